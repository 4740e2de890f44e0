using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL.Memory;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A database read from a native backup (Microsoft Tape Format as SQL Server writes it): the
	/// backup set's configuration record (MSCI block) and the pages of its data blocks (MSDA),
	/// which go to a page store by the page id in their headers. Differential backups appended
	/// later replace the pages they hold.
	/// </summary>
	public class BackupDataReader : PagedDatabaseReader
	{
		/// <summary>
		/// How a backup compressed by SQL Server starts; it is not in tape format.
		/// </summary>
		private const string CompressedMagic = "MSSQLBAK";

		private static readonly uint[] s_blockTypes = {
			BlockHdrType.BLOCK_HDR_MAGIC_TAPE, BlockHdrType.BLOCK_HDR_MAGIC_SSET, BlockHdrType.BLOCK_HDR_MAGIC_VOLB,
			BlockHdrType.BLOCK_HDR_MAGIC_SFMB, BlockHdrType.BLOCK_HDR_MAGIC_ESET, BlockHdrType.BLOCK_HDR_MAGIC_EOTM,
			BlockHdrType.BLOCK_HDR_MAGIC_MSCI, BlockHdrType.BLOCK_HDR_MAGIC_MSDA, BlockHdrType.BLOCK_HDR_MAGIC_MSTL,
			BlockHdrType.BLOCK_HDR_MAGIC_MSLS };
		private const uint ConfigStream = 0x4943514D; // MQCI
		private const uint DataStream = 0x4144514D; // MQDA

		private MemoryPages m_pages;
		private SQL_CONFIG_INFO m_backupInfo;

		public BackupDataReader(MemoryPages memoryData)
		{
			m_pages = memoryData;
		}

		/// <summary>
		/// Tells a native backup from a natively compressed one and from other files.
		/// </summary>
		public static BackupType TestBackupType(string fileName)
		{
			byte[] magic = new byte[CompressedMagic.Length];
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				stream.Read(magic, 0, magic.Length);
			if (Encoding.ASCII.GetString(magic) == CompressedMagic)
				return BackupType.NativeCompressed;
			return DataReader.ReadInt32(magic, 0) == BlockHdrType.BLOCK_HDR_MAGIC_TAPE ? BackupType.SQLSERVER : BackupType.None;
		}

		/// <summary>
		/// The configuration of the backup set read last (type, LSNs, database family).
		/// </summary>
		public SQL_CONFIG_INFO BackupInfo
		{
			get { return m_backupInfo; }
		}

		/// <summary>
		/// Native backups carry no password.
		/// </summary>
		public string BackupPassword
		{
			get { return string.Empty; }
		}

		public string DatabaseName
		{
			get { return GetDatabaseInfo().DatabaseName; }
		}

		public override bool IsOpen
		{
			get { return m_backupInfo != null; }
		}

		/// <summary>
		/// Reads backup set number backupSet of the file (1 the first, 0 the last): its
		/// configuration and, for a database backup, its pages. A canceled read stops early.
		/// </summary>
		public void Open(string fullBackupFile, int backupSet, ICallbackHandler callback)
		{
			Close();
			m_backupInfo = read(fullBackupFile, backupSet, callback, null);
		}

		/// <summary>
		/// Adds a differential backup of the same database: its pages replace those read so far.
		/// </summary>
		public void Append(string file, int backupSet, ICallbackHandler callback)
		{
			SQL_CONFIG_INFO info = read(file, backupSet, callback, m_backupInfo);
			if (info != null)
				m_backupInfo = info;
			// The boot page and the catalogs may have changed.
			base.Close();
		}

		public override Page GetPage(PAGE_ID pageId)
		{
			return m_backupInfo == null ? null : m_pages.GetPage(pageId);
		}

		/// <summary>
		/// Forgets the backup; its pages stay in the page store, which its owner disposes.
		/// </summary>
		public override void Close()
		{
			m_backupInfo = null;
			base.Close();
		}

		/// <summary>
		/// Reads a backup set; with full given, the set must be a differential backup of the same
		/// database family, which is checked before any page is stored. Returns null when canceled
		/// before the configuration was read.
		/// </summary>
		private SQL_CONFIG_INFO read(string fileName, int backupSet, ICallbackHandler callback, SQL_CONFIG_INFO full)
		{
			BackupType type = TestBackupType(fileName);
			if (type == BackupType.NativeCompressed)
				throw new InvalidDataException("A backup compressed by SQL Server cannot be read: " + fileName);
			if (type != BackupType.SQLSERVER)
				throw new InvalidDataException("Not a SQL Server backup: " + fileName);
			using (ReadFileStream stream = new ReadFileStream(fileName, callback))
			{
				if (backupSet <= 0)
				{
					using (FileStream counter = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						foreach (MtfStream item in streams(counter))
							backupSet = item.Set;
				}
				SQL_CONFIG_INFO info = null;
				byte[] page = new byte[Page.Size];
				int filled = 0;
				foreach (MtfStream item in streams(stream))
				{
					if (callback != null && callback.IsCanceled)
						return info;
					if (item.Set > backupSet)
						break;
					if (item.Set < backupSet)
						continue;
					if (item.Block == BlockHdrType.BLOCK_HDR_MAGIC_MSCI && item.Type == ConfigStream && info == null)
					{
						info = readConfig(stream, item.Header.FullLength);
						if (full != null && info.BackupType != SQL_BACKUP_TYPE.Differential)
							throw new InvalidDataException("Not a differential database backup: " + fileName);
						if (full != null && info.DatabaseFamilyID != full.DatabaseFamilyID)
							throw new InvalidDataException("The backup is of another database: " + fileName);
					}
					else if (item.Block == BlockHdrType.BLOCK_HDR_MAGIC_MSDA && item.Type == DataStream && info != null)
					{
						// The pages run on over the chunks of the stream; a page never written
						// (all zeros) has no page id and is left out. The 2-byte prefix before
						// them is not always flagged; a stream of pages and 2 bytes has it too.
						long length = item.Header.FullLength;
						if (((item.Header.MediaFormatAttributes & MTF_STREAM_HDR.STREAM_PREFIXED) != 0 || length % Page.Size == 2) && length >= 2)
						{
							stream.Seek(2, SeekOrigin.Current);
							length -= 2;
						}
						while (length > 0)
						{
							int count = stream.Read(page, filled, (int)Math.Min(Page.Size - filled, length));
							if (count <= 0)
								throw new EndOfStreamException("The backup ends inside its data: " + fileName);
							filled += count;
							length -= count;
							if (filled == Page.Size)
							{
								if (!new Page(page).Header.PageID.IsEmpty)
									m_pages.Add(page);
								filled = 0;
							}
						}
					}
				}
				if (info == null)
					throw new InvalidDataException(String.Format("The backup has no backup set {0}: {1}", backupSet, fileName));
				return info;
			}
		}

		/// <summary>
		/// The backup set record (SCIN) among the records of a configuration stream.
		/// </summary>
		private static SQL_CONFIG_INFO readConfig(Stream stream, long length)
		{
			byte[] data = new byte[length];
			if (stream.Read(data, 0, data.Length) != data.Length)
				throw new EndOfStreamException();
			int headerSize = Marshal.SizeOf(typeof(SQL_HEADER));
			for (int offset = 0; offset + headerSize <= data.Length; )
			{
				SQL_HEADER header = (SQL_HEADER)DataReader.ReadStruct(data, offset, typeof(SQL_HEADER));
				if (header.Size < headerSize || header.Size > data.Length - offset)
					break;
				if (header.Type == SQL_HEADER.SCIN)
					return (SQL_CONFIG_INFO)DataReader.ReadStruct(data, offset + headerSize, typeof(SQL_CONFIG_INFO));
				offset += (int)header.Size;
			}
			throw new InvalidDataException("The backup set has no configuration record.");
		}

		/// <summary>
		/// A stream of the file with the number of its backup set (counted by SSET blocks) and the
		/// descriptor block it belongs to.
		/// </summary>
		private class MtfStream
		{
			public int Set;
			public uint Block;
			public uint Type;
			public MTF_STREAM_HDR Header;
		}

		/// <summary>
		/// Walks the descriptor blocks and their streams; each stream is returned with the file
		/// positioned at its data. Blocks and streams start at 4-byte boundaries.
		/// </summary>
		private static IEnumerable<MtfStream> streams(Stream stream)
		{
			int set = 0;
			uint block = 0;
			int sfmbSize = 0;
			int blockHeaderSize = 4 + Marshal.SizeOf(typeof(MTF_DB_HDR));
			byte[] id = new byte[4];
			for (long position = 0; position + blockHeaderSize <= stream.Length; )
			{
				stream.Position = position;
				stream.Read(id, 0, id.Length);
				uint type = DataReader.ReadInt32(id, 0);
				if (Array.IndexOf(s_blockTypes, type) >= 0)
				{
					MTF_DB_HDR header;
					if (type == BlockHdrType.BLOCK_HDR_MAGIC_TAPE)
					{
						MTF_TAPE_DBLK tape = (MTF_TAPE_DBLK)DataReader.ReadStruct(stream, typeof(MTF_TAPE_DBLK));
						sfmbSize = 512 * tape.SoftFilemarkBlockSize;
						header = tape.Header;
					}
					else
						header = (MTF_DB_HDR)DataReader.ReadStruct(stream, typeof(MTF_DB_HDR));
					if (type == BlockHdrType.BLOCK_HDR_MAGIC_SSET)
						set++;
					block = type;
					long next = header.OffsetToFirstEvent;
					if (next < blockHeaderSize)
					{
						// A soft filemark may not say its size; the TAPE block does.
						if (type != BlockHdrType.BLOCK_HDR_MAGIC_SFMB || sfmbSize == 0)
							throw new InvalidDataException("Unknown backup structure at offset " + position);
						next = sfmbSize;
					}
					position = (position + next + 3) & ~3L;
				}
				else
				{
					MtfStream item = new MtfStream();
					item.Set = set;
					item.Block = block;
					item.Type = type;
					item.Header = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));
					long data = stream.Position;
					if (item.Header.FullLength < 0)
						throw new InvalidDataException("Unknown backup structure at offset " + position);
					yield return item;
					position = (data + item.Header.FullLength + 3) & ~3L;
				}
			}
		}
	}
}
