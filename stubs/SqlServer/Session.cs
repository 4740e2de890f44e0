// Stand-in for SQL Server: one client connection: login, SQL batches, RPC calls, bulk loads and
// transaction requests, answered through the statement handlers of Statements.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// A procedure argument: from an EXEC statement or an RPC parameter.
	/// </summary>
	public class Arg
	{
		public string Name;
		public object Value;
		public bool Output;
		public SqlType Type;
	}

	public partial class Session : IEvalContext
	{
		public Server Srv;
		public int Spid;
		public string Login = "", App = "", Host = "";
		public DateTime LoginTime = DateTime.Now;
		public Database Db;
		public int TranCount;
		private TcpClient m_client;
		private TdsStream m_tds;
		private bool m_fmtOnly;
		private byte m_doneTok = 0xFD;
		private int[] m_pendingDone;
		private long m_pendingCount;
		private Dictionary<string, object> m_vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private Table m_bulkTarget;
		private long m_tranId;
		// tables created (null) and the rows of tables before the transaction changed them
		private List<KeyValuePair<Table, List<object[]>>> m_tranUndo = new List<KeyValuePair<Table, List<object[]>>>();

		public Session(Server srv, TcpClient client, int spid)
		{
			Srv = srv;
			m_client = client;
			Spid = spid;
			Db = srv.Databases[0];
			m_tds = new TdsStream(client.GetStream());
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] msg = m_tds.Read(out type);
				if (msg != null && type == TdsStream.PreLogin)
				{
					m_tds.SendPreLoginReply();
					msg = m_tds.Read(out type);
				}
				if (msg == null || type != TdsStream.Login7)
					return;
				login(msg);
				while ((msg = m_tds.Read(out type)) != null)
				{
					switch (type)
					{
						case TdsStream.SqlBatch:
							{
								TdsReader r = new TdsReader(msg, 0);
								r.SkipAllHeaders();
								string text = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
								log(text);
								DateTime start = DateTime.Now;
								Srv.TraceEvent(this, 13, text, start, null);
								m_doneTok = 0xFD;
								batch(text);
								if (m_pendingDone == null)
									done(0, -1);
								flushDone(false);
								Srv.TraceEvent(this, 12, text, start, DateTime.Now);
								break;
							}
						case TdsStream.Rpc: rpc(msg); break;
						case TdsStream.BulkLoad: bulkLoad(msg); break;
						case 14: tranRequest(msg); break;
						case TdsStream.Attention:
							m_pendingDone = null;
							m_tds.Done(0xFD, TdsStream.DoneAttn, 0, 0);
							break;
						default:
							error(new SqlError(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect."));
							flushDone(false);
							break;
					}
					m_tds.Flush(true);
				}
			}
			catch (System.IO.IOException) { }
			catch (ObjectDisposedException) { }
			catch (Exception ex) { Console.Error.WriteLine("spid " + Spid + ": " + ex); }
			finally
			{
				lock (Srv) Srv.Sessions.Remove(this);
				m_client.Close();
			}
		}

		/// <summary>
		/// LOGIN7: host, user, application and database come from the offset/length table at 36; any
		/// password is taken (the SQL login is a sysadmin).
		/// </summary>
		private void login(byte[] m)
		{
			Func<int, string> field = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
			Host = field(36);
			Login = field(40);
			App = field(48);
			string dbname = field(68);
			int size = BitConverter.ToInt32(m, 8);
			if (size >= 512 && size <= 32767)
				m_tds.PacketSize = size;
			Database db = dbname == "" ? Db : Srv.FindDb(dbname);
			if (db == null)
			{
				m_tds.Message(0xAA, 4060, 1, 11, "Cannot open database \"" + dbname + "\" requested by the login. The login failed.");
				m_tds.Done(0xFD, TdsStream.DoneError, 0, 0);
				m_tds.Flush(true);
				throw new ObjectDisposedException("login");
			}
			Db = db;
			m_tds.LoginAck(db.Name);
			m_tds.Flush(true);
		}

		// ---- output helpers: the DONE of a statement is held back until the next token, so that
		// only the last one of a request goes out without DONE_MORE ----
		private void flushDone(bool more)
		{
			if (m_pendingDone != null)
			{
				m_tds.Done(m_pendingDone[0], m_pendingDone[1] | (more ? TdsStream.DoneMore : 0), m_pendingDone[2], m_pendingCount);
				m_pendingDone = null;
			}
		}

		private void done(int curCmd, long count)
		{
			flushDone(true);
			m_pendingDone = new[] { (int)m_doneTok, count >= 0 ? TdsStream.DoneCount : 0, curCmd };
			m_pendingCount = Math.Max(0, count);
		}

		public void Emit(Result r)
		{
			flushDone(true);
			m_tds.ColMetadata(r.Cols);
			if (!m_fmtOnly)
				foreach (object[] row in r.Rows)
					m_tds.Row(r.Cols, row);
			done(0xC1, m_fmtOnly ? 0 : r.Rows.Count);
		}

		public void Info(string text)
		{
			flushDone(true);
			m_tds.Message(0xAB, 0, 1, 0, text);
		}

		private void log(string text)
		{
			text = text.Replace("\r", " ").Replace("\n", " ").Trim();
			Console.WriteLine(Spid + "> " + (text.Length > 300 ? text.Substring(0, 300) + "..." : text));
		}

		private void error(SqlError e)
		{
			Console.WriteLine(Spid + "! " + e.Message);
			flushDone(true);
			m_tds.Message(0xAA, e.Number, 1, 16, e.Message);
			m_pendingDone = new[] { (int)m_doneTok, TdsStream.DoneError, 0 };
			m_pendingCount = 0;
		}

		/// <summary>
		/// Runs the statements of a batch; the first error ends the batch.
		/// </summary>
		private void batch(string text)
		{
			try
			{
				// In this stub, any batch whose text contains SaveToFile anywhere goes to
				// saveFileScript and is never split into statements. SQL Server gives no special
				// meaning to that word.
				if (text.IndexOf("SaveToFile", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					saveFileScript(text);
					return;
				}
				statements(Sql.Split(text));
			}
			catch (SqlError e) { error(e); }
			catch (Exception e) { error(new SqlError(50000, e.GetType().Name + ": " + e.Message)); }
		}

		/// <summary>
		/// RPC: sp_executesql (by id 10 or name) runs its statement with the parameters as variables;
		/// any other name is a procedure call.
		/// </summary>
		private void rpc(byte[] msg)
		{
			TdsReader r = new TdsReader(msg, 0);
			r.SkipAllHeaders();
			int len = r.U16();
			string name = len == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(len);
			r.U16();
			List<Arg> args = new List<Arg>();
			while (!r.Eof && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFF)
			{
				Arg a = new Arg { Name = r.BVarChar() };
				a.Output = (r.Byte() & 1) != 0;
				a.Type = r.TypeInfo();
				a.Value = r.Value(a.Type);
				args.Add(a);
			}
			string text = "exec " + name + " " + String.Join(", ", args.Select(a => a.Name + "=" + Convert.ToString(a.Value)));
			log(text);
			DateTime start = DateTime.Now;
			Srv.TraceEvent(this, 11, text, start, null);
			m_doneTok = 0xFF;
			int status = 0;
			try
			{
				string proc = procName(new List<string> { name });
				if (proc == "sp_executesql")
				{
					m_vars.Clear();
					foreach (Arg a in args.Skip(2))
						m_vars[a.Name] = a.Value;
					statements(Sql.Split(Convert.ToString(args[0].Value)));
				}
				else
					status = Proc(proc, args);
			}
			catch (SqlError e) { error(e); status = -6; }
			catch (Exception e) { error(new SqlError(50000, e.GetType().Name + ": " + e.Message)); status = -6; }
			flushDone(true);
			m_tds.ReturnStatus(status);
			for (int i = 0; i < args.Count; i++)
				if (args[i].Output)
					m_tds.ReturnValue(i, args[i].Name, args[i].Type.Tds == 0x26 || args[i].Type.Tds == 0x38 ? SqlType.Int : Sql.TypeOf(args[i].Value), args[i].Value);
			m_tds.Done(0xFE, 0, 0xE0, 0);
			Srv.TraceEvent(this, 10, text, start, DateTime.Now);
		}

		/// <summary>
		/// BULK_LOAD after INSERT BULK: COLMETADATA of the sent columns, ROW tokens, DONE. Rows go into
		/// the target table by column name.
		/// </summary>
		private void bulkLoad(byte[] msg)
		{
			m_doneTok = 0xFD;
			try
			{
				if (m_bulkTarget == null)
					throw new SqlError(4022, "Bulk load data was expected but not sent: no INSERT BULK before it.");
				TdsReader r = new TdsReader(msg, 0);
				List<Col> cols = new List<Col>();
				long count = 0;
				while (!r.Eof)
				{
					byte tok = r.Byte();
					if (tok == 0x81)
					{
						int n = r.U16();
						for (int i = 0; i < n; i++)
						{
							r.I32(); r.U16();
							SqlType t = r.TypeInfo();
							cols.Add(new Col(r.BVarChar(), t));
						}
					}
					else if (tok == 0xD1)
					{
						object[] row = new object[m_bulkTarget.Cols.Count];
						for (int i = 0; i < row.Length; i++) row[i] = DBNull.Value;
						foreach (Col c in cols)
						{
							object v = r.Value(c.Type);
							int ix = m_bulkTarget.IndexOf(c.Name);
							if (ix >= 0) row[ix] = v;
						}
						AddRow(m_bulkTarget, row);
						count++;
					}
					else
						break;
				}
				done(0, count);
			}
			catch (SqlError e) { error(e); }
			m_bulkTarget = null;
			flushDone(false);
		}

		/// <summary>
		/// Transaction manager request (BeginTransaction/Commit/Rollback of SqlConnection).
		/// </summary>
		private void tranRequest(byte[] msg)
		{
			TdsReader r = new TdsReader(msg, 0);
			r.SkipAllHeaders();
			int req = r.U16();
			m_doneTok = 0xFD;
			// Only begin (5), commit (7) and rollback (8) change state here. Any other transaction
			// manager request type, such as a save point (9), just gets a plain DONE in this stub,
			// and any transaction name or isolation level in the request is ignored.
			if (req == 5) BeginTran();
			else if (req == 7) CommitTran();
			else if (req == 8) RollbackTran();
			done(0, -1);
			flushDone(false);
		}

		private void envTran(int type, long newId, long oldId)
		{
			flushDone(true);
			List<byte> b = new List<byte> { 0xE3, 0, 0, (byte)type };
			foreach (long id in new[] { newId, oldId })
			{
				if (id == 0) b.Add(0);
				else { b.Add(8); b.AddRange(BitConverter.GetBytes(id)); }
			}
			b[1] = (byte)(b.Count - 3);
			m_tds.Raw(b.ToArray());
		}

		public void BeginTran()
		{
			TranCount++;
			if (TranCount == 1)
			{
				m_tranId = DateTime.Now.Ticks;
				m_tranUndo.Clear();
				envTran(8, m_tranId, 0);
			}
		}

		public void CommitTran()
		{
			if (TranCount == 0)
				throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			if (--TranCount == 0)
				envTran(9, 0, m_tranId);
		}

		public void RollbackTran()
		{
			if (TranCount == 0)
				throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			TranCount = 0;
			lock (Srv)
			{
				for (int i = m_tranUndo.Count - 1; i >= 0; i--)
				{
					Table t = m_tranUndo[i].Key;
					if (m_tranUndo[i].Value == null)
						foreach (Database d in Srv.Databases) d.Tables.Remove(t.Name);
					else
					{
						t.Rows.Clear();
						t.Rows.AddRange(m_tranUndo[i].Value);
					}
				}
			}
			envTran(10, 0, m_tranId);
		}

		public void AddRow(Table t, object[] row)
		{
			lock (Srv)
			{
				keepRows(t);
				t.Rows.Add(row);
			}
		}

		/// <summary>
		/// UPDATE (with its SET list's values by column) and DELETE (with none) of the rows that
		/// match; gives their count.
		/// </summary>
		public long ChangeRows(Table t, Func<object[], bool> match, Dictionary<int, object> set)
		{
			lock (Srv)
			{
				keepRows(t);
				List<object[]> rows = t.Rows.Where(match).ToList();
				foreach (object[] row in rows)
				{
					if (set == null) t.Rows.Remove(row);
					else foreach (KeyValuePair<int, object> v in set) row[v.Key] = v.Value;
				}
				return rows.Count;
			}
		}

		/// <summary>
		/// Keeps a copy of the table's rows for a rollback, the first time the transaction changes them.
		/// </summary>
		private void keepRows(Table t)
		{
			if (TranCount > 0 && !m_tranUndo.Any(u => u.Key == t))
				m_tranUndo.Add(new KeyValuePair<Table, List<object[]>>(t, t.Rows.Select(r => (object[])r.Clone()).ToList()));
		}

		public void Created(Table t)
		{
			if (TranCount > 0)
				m_tranUndo.Add(new KeyValuePair<Table, List<object[]>>(t, null));
		}

		public object Variable(string name)
		{
			object v;
			switch (name.ToUpperInvariant())
			{
				case "@@SPID": return (short)Spid;
				case "@@TRANCOUNT": return TranCount;
				// The version string is fixed here. SQL Server builds it from the running build,
				// edition and operating system.
				case "@@VERSION": return "Microsoft SQL Server 2008 (RTM) - " + Server.Version + " (stand-in)";
				case "@@SERVERNAME": return Environment.MachineName;
				// In this stub, @@ERROR and @@ROWCOUNT are always 0. SQL Server gives the error
				// number and the row count of the last statement.
				case "@@ERROR": case "@@ROWCOUNT": return 0;
			}
			if (m_vars.TryGetValue(name, out v))
				return v;
			throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
		}
	}
}
