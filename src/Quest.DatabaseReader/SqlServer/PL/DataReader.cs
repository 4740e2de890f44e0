using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Little-endian reading and writing of SQL Server on-disk data, from byte arrays and from
	/// memory links (which address Offset bytes into a shared buffer).
	/// </summary>
	public static partial class DataReader
	{
		public static ushort ReadInt16(byte[] data, int offset)
		{
			return (ushort)(data[offset] | (data[offset + 1] << 8));
		}

		public static ushort ReadInt16(MemoryLink data, int offset)
		{
			return ReadInt16(data.Data, data.Offset + offset);
		}

		public static uint ReadInt32(byte[] data, int offset)
		{
			return BitConverter.ToUInt32(data, offset);
		}

		public static uint ReadInt32(MemoryLink data, int offset)
		{
			return ReadInt32(data.Data, data.Offset + offset);
		}

		public static ulong ReadInt64(byte[] data, int offset)
		{
			return BitConverter.ToUInt64(data, offset);
		}

		public static ulong ReadInt64(MemoryLink data, int offset)
		{
			return ReadInt64(data.Data, data.Offset + offset);
		}

		/// <summary>
		/// A signed little-endian integer of 1 to 8 bytes (tinyint is unsigned).
		/// </summary>
		public static long ReadInt(byte[] data, int offset, int length)
		{
			switch (length)
			{
				case 1: return data[offset];
				case 2: return BitConverter.ToInt16(data, offset);
				case 4: return BitConverter.ToInt32(data, offset);
				case 8: return BitConverter.ToInt64(data, offset);
			}
			long value = 0;
			for (int i = length - 1; i >= 0; i--)
				value = (value << 8) | data[offset + i];
			return value;
		}

		/// <summary>
		/// An unsigned big-endian integer of up to 8 bytes, as binary values from a server come.
		/// </summary>
		public static long ReadIntBE(byte[] data, int offset, int length)
		{
			long value = 0;
			for (int i = 0; i < length; i++)
				value = (value << 8) | data[offset + i];
			return value;
		}

		public static void WriteInt16(byte[] data, int offset, ushort value)
		{
			data[offset] = (byte)value;
			data[offset + 1] = (byte)(value >> 8);
		}

		public static void WriteInt32(byte[] data, int offset, uint value)
		{
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, 4);
		}

		public static void WriteInt64(byte[] data, int offset, ulong value)
		{
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, 8);
		}

		/// <summary>
		/// Builds a structure (struct or class with sequential layout) from its bytes at offset.
		/// </summary>
		public static object ReadStruct(byte[] data, int offset, Type type)
		{
			int size = Marshal.SizeOf(type);
			if (offset + size > data.Length)
			{
				// A short buffer (e.g. the end of a log record) reads as zeros past its end.
				byte[] padded = new byte[size];
				Array.Copy(data, offset, padded, 0, Math.Max(0, data.Length - offset));
				data = padded;
				offset = 0;
			}
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset), type);
			}
			finally
			{
				handle.Free();
			}
		}

		public static object ReadStruct(MemoryLink data, int offset, Type type)
		{
			return ReadStruct(data.Data, data.Offset + offset, type);
		}

		/// <summary>
		/// Reads the next structure from a stream; throws at the end of the stream.
		/// </summary>
		public static object ReadStruct(Stream stream, Type type)
		{
			byte[] data = new byte[Marshal.SizeOf(type)];
			int read = 0;
			while (read < data.Length)
			{
				int count = stream.Read(data, read, data.Length - read);
				if (count <= 0)
					throw new EndOfStreamException();
				read += count;
			}
			return ReadStruct(data, 0, type);
		}

		public static void WriteStruct(byte[] data, int offset, object value)
		{
			int size = Marshal.SizeOf(value);
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(value, new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset), false);
			}
			finally
			{
				handle.Free();
			}
		}

		public static byte[] ExtractBytes(byte[] data, int offset, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(data, offset, result, 0, length);
			return result;
		}

		public static byte[] ExtractBytes(MemoryLink data, int offset, int length)
		{
			return ExtractBytes(data.Data, data.Offset + offset, length);
		}

		public static byte[] ConcatBytes(byte[] first, byte[] second)
		{
			return ConcatBytes(first, 0, first.Length, second, 0, second.Length);
		}

		public static byte[] ConcatBytes(byte[] first, int firstOffset, int firstLength, byte[] second, int secondOffset, int secondLength)
		{
			byte[] result = new byte[firstLength + secondLength];
			Array.Copy(first, firstOffset, result, 0, firstLength);
			Array.Copy(second, secondOffset, result, firstLength, secondLength);
			return result;
		}

		public static bool IsEqual(byte[] first, byte[] second)
		{
			if (first == null || second == null)
				return first == second;
			if (first.Length != second.Length)
				return false;
			for (int i = 0; i < first.Length; i++)
				if (first[i] != second[i])
					return false;
			return true;
		}

		/// <summary>
		/// Rounds an offset up to the next multiple of 4, the alignment of log record parts.
		/// </summary>
		public static int ShiftToWord(long offset)
		{
			return (int)((offset + 3) & ~3L);
		}

		/// <summary>
		/// Lower-case hexadecimal of the low byteCount bytes of value, e.g. IntToHex(0x2c0, 4) is "000002c0".
		/// </summary>
		public static string IntToHex(long value, int byteCount)
		{
			return (value & (byteCount >= 8 ? -1L : (1L << (byteCount * 8)) - 1)).ToString("x" + (byteCount * 2));
		}

		/// <summary>
		/// The number the text starts with ("1024 KB" gives 1024); 0 when there is none.
		/// </summary>
		public static int GetIntPart(string text)
		{
			text = text.Trim();
			int length = 0;
			while (length < text.Length && Char.IsDigit(text[length]))
				length++;
			return length == 0 ? 0 : int.Parse(text.Substring(0, length));
		}

		public static string ListToString(IEnumerable list)
		{
			StringBuilder sb = new StringBuilder();
			foreach (object item in list)
			{
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(item);
			}
			return sb.ToString();
		}
	}
}
