// Stand-in for SQL Server: reads the virtual log files, log blocks and log records of a
// transaction log file (.ldf) for DBCC LOGINFO, DBCC LOG and the agent procedures.
using System;
using System.Collections.Generic;
using System.IO;

namespace SqlServerStandIn
{
	/// <summary>
	/// A virtual log file: header at StartOffset (0xAB, parity, sequence number, status, size), log
	/// blocks from StartOffset + 8 KB on.
	/// </summary>
	public class Vlf
	{
		public long StartOffset, FileSize;
		public uint SeqNo;
		public int Parity, Status;
	}

	/// <summary>
	/// A log block as read from the file (sector parity bytes still in place) and its position.
	/// </summary>
	public class LogBlock
	{
		public long FileOffset;
		public byte[] Raw;
		public uint SeqNo, BlockOffset;
	}

	public class LogRecordInfo
	{
		public uint SeqNo, BlockOffset;
		public int Slot;
		public byte[] Data;

		/// <summary>
		/// Order of an LSN written as "0000001a:0000004f:0002".
		/// </summary>
		public static decimal Key(string lsn)
		{
			string[] p = lsn.Trim().Split(':');
			return UInt32.Parse(p[0], System.Globalization.NumberStyles.HexNumber) * 281474976710656m
				+ UInt32.Parse(p[1], System.Globalization.NumberStyles.HexNumber) * 65536m + UInt16.Parse(p[2], System.Globalization.NumberStyles.HexNumber);
		}

		public string Lsn { get { return String.Format("{0:x8}:{1:x8}:{2:x4}", SeqNo, BlockOffset, Slot); } }
		public byte[] LsnBytes
		{
			get
			{
				byte[] r = new byte[10];
				BitConverter.GetBytes(SeqNo).CopyTo(r, 0);
				BitConverter.GetBytes(BlockOffset).CopyTo(r, 4);
				BitConverter.GetBytes((ushort)Slot).CopyTo(r, 8);
				return r;
			}
		}
	}

	public static class LogFile
	{
		public static List<Vlf> ReadVlfs(string path)
		{
			List<Vlf> list = new List<Vlf>();
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] h = new byte[32];
				long pos = 0x2000;
				while (pos + 32 <= fs.Length)
				{
					fs.Position = pos;
					fs.Read(h, 0, 32);
					Vlf v = new Vlf();
					v.StartOffset = pos;
					v.FileSize = BitConverter.ToInt64(h, 16);
					if (h[0] != 0xAB || v.FileSize <= 0)
						v.FileSize = fs.Length - pos;
					v.Parity = h[1];
					v.SeqNo = BitConverter.ToUInt32(h, 4);
					v.Status = BitConverter.ToUInt16(h, 12) == 2 ? 2 : 0;
					list.Add(v);
					pos += v.FileSize;
				}
			}
			return list;
		}

		/// <summary>
		/// The blocks of a virtual log file written in its current pass: parity and sequence number of
		/// each block header match the file's header.
		/// </summary>
		public static List<LogBlock> ReadBlocks(string path, Vlf vlf)
		{
			List<LogBlock> list = new List<LogBlock>();
			if (vlf.SeqNo == 0)
				return list;
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				long pos = vlf.StartOffset + 0x2000, end = vlf.StartOffset + vlf.FileSize;
				byte[] h = new byte[24];
				while (pos + 512 <= end)
				{
					fs.Position = pos;
					if (fs.Read(h, 0, 24) < 24)
						break;
					int size = BitConverter.ToUInt16(h, 6);
					uint seq = BitConverter.ToUInt32(h, 12);
					if ((h[0] & 0xC0) != vlf.Parity || (h[0] & 0x10) == 0 || seq != vlf.SeqNo || size == 0 || size % 512 != 0 || pos + size > end)
						break;
					LogBlock blk = new LogBlock();
					blk.FileOffset = pos;
					blk.SeqNo = seq;
					blk.BlockOffset = BitConverter.ToUInt32(h, 16);
					blk.Raw = new byte[size];
					fs.Position = pos;
					fs.Read(blk.Raw, 0, size);
					list.Add(blk);
					pos += size;
				}
			}
			return list;
		}

		/// <summary>
		/// The block's bytes with the first byte of each sector back in place (sector s from the
		/// array at the block's end, size - 1 - s), as the agent hands blocks on.
		/// </summary>
		public static byte[] Restored(LogBlock blk)
		{
			byte[] d = (byte[])blk.Raw.Clone();
			for (int s = 0; s < d.Length / 512; s++)
				d[s * 512] = d[d.Length - 1 - s];
			return d;
		}

		/// <summary>
		/// Records of a block: the first byte of each sector after the first goes back from the array
		/// at the block's end (sector s at size - 1 - s); the slot array ends at the offset in bytes 4-5
		/// and holds one offset per record, the first record last.
		/// </summary>
		public static List<LogRecordInfo> Records(LogBlock blk)
		{
			byte[] d = Restored(blk);
			int size = d.Length;
			int count = BitConverter.ToUInt16(d, 2), slotEnd = BitConverter.ToUInt16(d, 4);
			int slotStart = slotEnd - 2 * count;
			List<LogRecordInfo> list = new List<LogRecordInfo>();
			for (int i = 0; i < count; i++)
			{
				int off = BitConverter.ToUInt16(d, slotEnd - 2 * (i + 1));
				int next = i + 1 < count ? BitConverter.ToUInt16(d, slotEnd - 2 * (i + 2)) : slotStart;
				if (off <= 0 || next <= off || next > size)
					break;
				LogRecordInfo r = new LogRecordInfo();
				r.SeqNo = blk.SeqNo;
				r.BlockOffset = blk.BlockOffset;
				r.Slot = i + 1;
				r.Data = new byte[next - off];
				Buffer.BlockCopy(d, off, r.Data, 0, r.Data.Length);
				list.Add(r);
			}
			return list;
		}

		/// <summary>
		/// All records of the log in LSN order.
		/// </summary>
		public static List<LogRecordInfo> AllRecords(string path)
		{
			List<Vlf> vlfs = ReadVlfs(path);
			vlfs.Sort((a, b) => a.SeqNo.CompareTo(b.SeqNo));
			List<LogRecordInfo> list = new List<LogRecordInfo>();
			foreach (Vlf v in vlfs)
				foreach (LogBlock blk in ReadBlocks(path, v))
					list.AddRange(Records(blk));
			return list;
		}
	}
}
