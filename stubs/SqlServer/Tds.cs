// Stand-in for SQL Server: the TDS 7.3 wire protocol (packets, pre-login, login, tokens, typed values)
// as far as the managed SqlClient of Mono uses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// A column or value type on the wire; Tds is the TDS type byte, Size its length field.
	/// </summary>
	public class SqlType
	{
		public byte Tds;
		public int Size;
		public byte Prec, Scale;

		public SqlType(byte tds, int size) { Tds = tds; Size = size; }

		public static SqlType Int { get { return new SqlType(0x26, 4); } }
		public static SqlType BigInt { get { return new SqlType(0x26, 8); } }
		public static SqlType Bit { get { return new SqlType(0x68, 1); } }
		public static SqlType DateTime { get { return new SqlType(0x6F, 8); } }
		public static SqlType NVarChar(int n) { return n <= 0 || n > 4000 ? new SqlType(0xE7, 0xFFFF) : new SqlType(0xE7, n * 2); }
		public static SqlType VarBinary(int n) { return n <= 0 || n > 8000 ? new SqlType(0xA5, 0xFFFF) : new SqlType(0xA5, n); }
		public static SqlType Decimal(int p, int s) { SqlType t = new SqlType(0x6A, 17); t.Prec = (byte)p; t.Scale = (byte)s; return t; }

		public bool IsPlp { get { return Size == 0xFFFF && (Tds == 0xE7 || Tds == 0xA5 || Tds == 0xA7 || Tds == 0xEF || Tds == 0xAF || Tds == 0xAD) || Tds == 0xF1; } }

		/// <summary>
		/// The wire type for a column type of CREATE TABLE ("int", "nvarchar(50)", "decimal(18, 2)"...).
		/// Text types travel as nvarchar, binary ones as varbinary, date and time ones as datetime.
		/// </summary>
		public static SqlType FromSql(string text)
		{
			string t = text.ToLowerInvariant().Replace("[", "").Replace("]", "").Replace(" ", "");
			int p = t.IndexOf('(');
			string name = p < 0 ? t : t.Substring(0, p);
			string[] args = p < 0 ? new string[0] : t.Substring(p + 1).TrimEnd(')').Split(',');
			int n = args.Length > 0 && args[0] != "max" ? int.Parse(args[0]) : -1;
			switch (name)
			{
				case "int": return Int;
				case "bigint": return BigInt;
				case "smallint": return new SqlType(0x26, 2);
				case "tinyint": return new SqlType(0x26, 1);
				case "bit": return Bit;
				case "float": return new SqlType(0x6D, 8);
				case "real": return new SqlType(0x6D, 4);
				// smallmoney is widened to 8-byte money in this stub, whereas SQL Server sends
				// smallmoney with a length of 4.
				case "money": case "smallmoney": return new SqlType(0x6E, 8);
				case "decimal": case "numeric": return Decimal(n < 0 ? 18 : n, args.Length > 1 ? int.Parse(args[1]) : 0);
				case "uniqueidentifier": return new SqlType(0x24, 16);
				case "datetime": case "smalldatetime": case "date": case "datetime2": case "datetimeoffset": case "time": return DateTime;
				case "char": case "varchar": case "nchar": case "nvarchar": return NVarChar(n < 0 && args.Length == 0 ? 1 : n);
				// xml and sql_variant travel as nvarchar(max) in this stub, whereas SQL Server
				// describes them with their own xml (0xF1) and sql_variant (0x62) types.
				case "text": case "ntext": case "xml": case "sql_variant": case "sysname": return name == "sysname" ? NVarChar(128) : NVarChar(-1);
				case "binary": case "varbinary": return VarBinary(n < 0 && args.Length == 0 ? 1 : n);
				case "image": return VarBinary(-1);
				case "timestamp": case "rowversion": return VarBinary(8);
			}
			throw new SqlError(2715, "Column, parameter, or variable: cannot find data type " + text + ".");
		}
	}

	public class Col
	{
		public string Name;
		public SqlType Type;
		public bool Identity;
		public Col(string name, SqlType type) { Name = name; Type = type; }
	}

	/// <summary>
	/// A result set: columns and rows of values (DBNull or null for NULL).
	/// </summary>
	public class Result
	{
		public List<Col> Cols = new List<Col>();
		public List<object[]> Rows = new List<object[]>();

		public Result(params object[] nameTypePairs)
		{
			for (int i = 0; i < nameTypePairs.Length; i += 2)
				Cols.Add(new Col((string)nameTypePairs[i], (SqlType)nameTypePairs[i + 1]));
		}

		public Result Add(params object[] row) { Rows.Add(row); return this; }
	}

	/// <summary>
	/// An error answered to the client (number and message as SQL Server gives them).
	/// </summary>
	public class SqlError : Exception
	{
		public int Number;
		public SqlError(int number, string message) : base(message) { Number = number; }
	}

	/// <summary>
	/// Reads client messages (packets joined up to end of message) and writes server messages.
	/// </summary>
	public class TdsStream
	{
		public const byte SqlBatch = 1, Rpc = 3, Attention = 6, BulkLoad = 7, Login7 = 16, PreLogin = 18;
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		private NetworkStream m_net;
		private MemoryStream m_out = new MemoryStream();
		private byte m_outType = 4;
		public int PacketSize = 4096;

		public TdsStream(NetworkStream net) { m_net = net; }

		/// <summary>
		/// Next whole message: its type and bytes; null at end of stream.
		/// </summary>
		public byte[] Read(out byte type)
		{
			MemoryStream msg = new MemoryStream();
			byte[] head = new byte[8];
			type = 0;
			while (true)
			{
				if (!readFull(head, 8))
					return null;
				type = head[0];
				int len = (head[2] << 8 | head[3]) - 8;
				byte[] body = new byte[len];
				if (!readFull(body, len))
					return null;
				msg.Write(body, 0, len);
				if ((head[1] & 1) != 0)
					return msg.ToArray();
			}
		}

		private bool readFull(byte[] buf, int len)
		{
			int got = 0;
			while (got < len)
			{
				int n = m_net.Read(buf, got, len - got);
				if (n <= 0)
					return false;
				got += n;
			}
			return true;
		}

		public bool HasOutput { get { return m_out.Length > 0; } }

		/// <summary>
		/// Sends what was written as packets; the last one ends the message when eom is set.
		/// </summary>
		public void Flush(bool eom)
		{
			byte[] data = m_out.ToArray();
			m_out.SetLength(0);
			int pos = 0, max = PacketSize - 8;
			do
			{
				int len = Math.Min(max, data.Length - pos);
				bool last = pos + len >= data.Length;
				byte[] pkt = new byte[len + 8];
				pkt[0] = m_outType;
				pkt[1] = (byte)(last && eom ? 1 : 0);
				pkt[2] = (byte)((len + 8) >> 8);
				pkt[3] = (byte)(len + 8);
				// The SPID bytes 4 and 5 stay zero in this stub, whereas SQL Server puts the
				// session's SPID in the header of the packets it sends.
				pkt[6] = 1;
				Buffer.BlockCopy(data, pos, pkt, 8, len);
				m_net.Write(pkt, 0, pkt.Length);
				pos += len;
			} while (pos < data.Length);
			m_net.Flush();
		}

		public void SendPreLoginReply()
		{
			// VERSION 10.0.1600, ENCRYPTION not supported, INSTOPT, THREADID, MARS off.
			byte[] opts = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 4, 4, 0, 38, 0, 1, 0xFF,
				10, 0, 0x06, 0x40, 0, 0, 2, 0, 0, 0, 0, 0, 0 };
			m_outType = 4;
			m_out.Write(opts, 0, opts.Length);
			Flush(true);
		}

		// ---- token writers ----
		private void b(int v) { m_out.WriteByte((byte)v); }
		private void u16(int v) { b(v); b(v >> 8); }
		private void i32(int v) { u16(v); u16(v >> 16); }
		private void i64(long v) { i32((int)v); i32((int)(v >> 32)); }
		private void bytes(byte[] v) { m_out.Write(v, 0, v.Length); }
		private void bvarchar(string s) { s = s ?? ""; b(s.Length); bytes(Encoding.Unicode.GetBytes(s)); }
		private void usvarchar(string s) { u16(s.Length); bytes(Encoding.Unicode.GetBytes(s)); }

		public void LoginAck(string database)
		{
			// Only the database, collation and packet size changes are sent here; SQL Server also
			// sends a language change with message 5703 in its login reply.
			EnvChange(1, database, "master");
			Message(0xAB, 5701, 2, 0, "Changed database context to '" + database + "'.");
			b(0xE3); u16(1 + 1 + 5 + 1); b(7); b(5); bytes(Collation); b(0);
			byte[] prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
			b(0xAD); u16(1 + 4 + 1 + prog.Length + 4); b(1);
			b(0x73); b(0x0B); b(0x00); b(0x03); // TDS 7.3B, big-endian
			b(prog.Length / 2); bytes(prog); b(10); b(0); b(0x06); b(0x40);
			EnvChange(4, PacketSize.ToString(), "4096");
			Done(0xFD, 0, 0, 0);
		}

		public void Raw(byte[] data) { bytes(data); }

		public void EnvChange(int type, string value, string old)
		{
			b(0xE3); u16(1 + 1 + value.Length * 2 + 1 + old.Length * 2); b(type); bvarchar(value); bvarchar(old);
		}

		/// <summary>
		/// ERROR (0xAA) or INFO (0xAB) token.
		/// </summary>
		public void Message(int token, int number, int state, int cls, string text)
		{
			string server = Environment.MachineName;
			b(token); u16(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
			// The procedure name is always empty and the line number always 1 in this stub,
			// whereas SQL Server reports the procedure and the line of the batch that raised the
			// message.
			i32(number); b(state); b(cls); usvarchar(text); bvarchar(server); b(0); i32(1);
		}

		public const int DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;

		public void Done(int token, int status, int curCmd, long count)
		{
			b(token); u16(status); u16(curCmd); i64(count);
		}

		public void ReturnStatus(int value) { b(0x79); i32(value); }

		public void ReturnValue(int ordinal, string name, SqlType type, object value)
		{
			b(0xAC); u16(ordinal); bvarchar(name); b(1); i32(0); u16(0); typeInfo(type); writeValue(type, value);
		}

		public void ColMetadata(List<Col> cols)
		{
			b(0x81); u16(cols.Count);
			foreach (Col c in cols)
			{
				i32(0);
				// Every column is flagged nullable whatever its definition, whereas SQL Server
				// sets the nullable flag only for columns that allow NULL.
				u16(0x0001 | 0x0008 | (c.Identity ? 0x0010 : 0)); // nullable, updatable
				typeInfo(c.Type);
				bvarchar(c.Name);
			}
		}

		public void Row(List<Col> cols, object[] row)
		{
			b(0xD1);
			for (int i = 0; i < cols.Count; i++)
				writeValue(cols[i].Type, i < row.Length ? row[i] : null);
		}

		private void typeInfo(SqlType t)
		{
			b(t.Tds);
			if (t.Tds == 0xE7 || t.Tds == 0xA5)
			{
				u16(t.Size);
				if (t.Tds == 0xE7)
					bytes(Collation);
			}
			else
			{
				b(t.Size);
				if (t.Tds == 0x6A)
				{
					b(t.Prec); b(t.Scale);
				}
			}
		}

		private void writeValue(SqlType t, object v)
		{
			bool isNull = v == null || v is DBNull;
			byte[] data = null;
			if (!isNull)
				data = ToBytes(t, v);
			if (t.Tds == 0xE7 || t.Tds == 0xA5)
			{
				if (t.IsPlp)
				{
					if (isNull) { i64(-1); return; }
					i64(data.Length);
					if (data.Length > 0) { i32(data.Length); bytes(data); }
					i32(0);
				}
				else if (isNull)
					u16(0xFFFF);
				else
				{
					u16(data.Length); bytes(data);
				}
			}
			else if (isNull)
				b(0);
			else
			{
				b(data.Length); bytes(data);
			}
		}

		/// <summary>
		/// Bytes of a value in its wire type (without the length prefix).
		/// </summary>
		public static byte[] ToBytes(SqlType t, object v)
		{
			switch (t.Tds)
			{
				case 0x26:
					{
						long n = Convert.ToInt64(v is bool ? ((bool)v ? 1 : 0) : v);
						byte[] all = BitConverter.GetBytes(n);
						Array.Resize(ref all, t.Size);
						return all;
					}
				case 0x68: return new byte[] { (byte)(Convert.ToBoolean(v) ? 1 : 0) };
				case 0x6D: return t.Size == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v));
				case 0x6F:
					{
						DateTime d = Convert.ToDateTime(v);
						int days = (d.Date - new DateTime(1900, 1, 1)).Days;
						int ticks = (int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
						byte[] r = new byte[8];
						BitConverter.GetBytes(days).CopyTo(r, 0);
						BitConverter.GetBytes(ticks).CopyTo(r, 4);
						return r;
					}
				case 0x6E:
					{
						long m = (long)(Convert.ToDecimal(v) * 10000m);
						byte[] r = new byte[8];
						BitConverter.GetBytes((int)(m >> 32)).CopyTo(r, 0);
						BitConverter.GetBytes((uint)m).CopyTo(r, 4);
						return r;
					}
				case 0x6A:
					{
						decimal d = Math.Round(Convert.ToDecimal(v), t.Scale), scaled = Math.Abs(d);
						for (int i = 0; i < t.Scale; i++) scaled *= 10;
						int[] bits = decimal.GetBits(decimal.Truncate(scaled));
						byte[] r = new byte[17];
						r[0] = (byte)(d < 0 ? 0 : 1);
						for (int i = 0; i < 3; i++)
							BitConverter.GetBytes(bits[i]).CopyTo(r, 1 + i * 4);
						return r;
					}
				case 0x24: return (v is Guid ? (Guid)v : new Guid(v.ToString())).ToByteArray();
				case 0xE7: return Encoding.Unicode.GetBytes(v is byte[] ? "0x" + BitConverter.ToString((byte[])v).Replace("-", "") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
				case 0xA5: return v is byte[] ? (byte[])v : Encoding.Unicode.GetBytes(v.ToString());
			}
			throw new InvalidOperationException("type " + t.Tds);
		}
	}

	/// <summary>
	/// Reads typed values as the client sends them (RPC parameters, bulk-load rows).
	/// </summary>
	public class TdsReader
	{
		public byte[] Data;
		public int Pos;

		public TdsReader(byte[] data, int pos) { Data = data; Pos = pos; }

		public bool Eof { get { return Pos >= Data.Length; } }
		public byte Byte() { return Data[Pos++]; }
		public int U16() { int v = BitConverter.ToUInt16(Data, Pos); Pos += 2; return v; }
		public int I32() { int v = BitConverter.ToInt32(Data, Pos); Pos += 4; return v; }
		public long I64() { long v = BitConverter.ToInt64(Data, Pos); Pos += 8; return v; }
		public byte[] Bytes(int n) { byte[] r = new byte[n]; Buffer.BlockCopy(Data, Pos, r, 0, n); Pos += n; return r; }
		public string Chars(int n) { string s = Encoding.Unicode.GetString(Data, Pos, n * 2); Pos += n * 2; return s; }
		public string BVarChar() { return Chars(Byte()); }

		/// <summary>
		/// Skips ALL_HEADERS at the start of a batch or RPC message.
		/// </summary>
		public void SkipAllHeaders()
		{
			int len = BitConverter.ToInt32(Data, Pos);
			if (len >= 4 && len <= Data.Length - Pos)
				Pos += len;
		}

		public SqlType TypeInfo()
		{
			byte t = Byte();
			SqlType st = new SqlType(t, 0);
			switch (t)
			{
				case 0x30: case 0x32: st.Size = 1; break;
				case 0x34: st.Size = 2; break;
				case 0x38: case 0x3B: case 0x3A: case 0x7A: st.Size = 4; break;
				case 0x7F: case 0x3E: case 0x3D: case 0x3C: st.Size = 8; break;
				case 0x1F: break;
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: st.Size = Byte(); break;
				case 0x6A: case 0x6C: st.Size = Byte(); st.Prec = Byte(); st.Scale = Byte(); break;
				case 0xE7: case 0xA7: case 0xAF: case 0xEF: st.Size = U16(); Pos += 5; break;
				case 0xA5: case 0xAD: st.Size = U16(); break;
				case 0xF1: if (Byte() != 0) { BVarChar(); BVarChar(); Chars(U16()); } st.Size = 0xFFFF; break;
				// Text, ntext and image parameters (0x23, 0x63, 0x22) are rejected with this error
				// here, whereas SQL Server accepts them in RPC requests.
				default: throw new SqlError(8009, "Unsupported type 0x" + t.ToString("X2") + " in request.");
			}
			return st;
		}

		public object Value(SqlType t)
		{
			int len;
			switch (t.Tds)
			{
				case 0x1F: return DBNull.Value;
				case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x3B: case 0x3E: case 0x3D: case 0x3A: case 0x3C: case 0x7A:
					len = t.Size; break;
				case 0xE7: case 0xA7: case 0xAF: case 0xEF: case 0xA5: case 0xAD: case 0xF1:
					if (t.IsPlp)
					{
						long total = I64();
						if (total == -1) return DBNull.Value;
						MemoryStream ms = new MemoryStream();
						for (int n = I32(); n > 0; n = I32())
							ms.Write(Bytes(n), 0, n);
						return convert(t, ms.ToArray());
					}
					len = U16();
					if (len == 0xFFFF) return DBNull.Value;
					return convert(t, Bytes(len));
				default:
					len = Byte();
					if (len == 0) return DBNull.Value;
					break;
			}
			return convert(t, Bytes(len));
		}

		private static object convert(SqlType t, byte[] d)
		{
			switch (t.Tds)
			{
				case 0x30: return (int)d[0];
				case 0x32: case 0x68: return d[0] != 0;
				case 0x34: return (int)BitConverter.ToInt16(d, 0);
				case 0x38: return BitConverter.ToInt32(d, 0);
				case 0x7F: return BitConverter.ToInt64(d, 0);
				case 0x26: return d.Length == 8 ? BitConverter.ToInt64(d, 0) : d.Length == 4 ? BitConverter.ToInt32(d, 0) : d.Length == 2 ? BitConverter.ToInt16(d, 0) : (object)(int)d[0];
				case 0x3B: case 0x3E: case 0x6D: return d.Length == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
				case 0x3D: case 0x3A: case 0x6F:
					if (d.Length == 4)
						return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
					return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, 0)).AddMilliseconds(Math.Round(BitConverter.ToInt32(d, 4) / 0.3));
				case 0x3C: case 0x7A: case 0x6E:
					if (d.Length == 4) return BitConverter.ToInt32(d, 0) / 10000m;
					return ((long)BitConverter.ToInt32(d, 0) << 32 | BitConverter.ToUInt32(d, 4)) / 10000m;
				case 0x6A: case 0x6C:
					{
						decimal m = new decimal(BitConverter.ToInt32(d, 1), d.Length > 5 ? BitConverter.ToInt32(d, 5) : 0, d.Length > 9 ? BitConverter.ToInt32(d, 9) : 0, d[0] == 0, t.Scale);
						return m;
					}
				case 0x24: return new Guid(d);
				case 0xE7: case 0xEF: case 0xF1: return Encoding.Unicode.GetString(d);
				case 0xA7: case 0xAF: return Encoding.GetEncoding(1252).GetString(d);
				default: return d;
			}
		}
	}
}
