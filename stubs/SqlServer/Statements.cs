// Stand-in for SQL Server: the statement families the program sends (USE, SELECT over system
// tables and functions, EXEC of system and agent procedures, DBCC, CREATE TABLE, INSERT BULK,
// transactions, undo/redo script statements), each answered from the database files and the
// server's state; anything else is answered with an error naming the statement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;

namespace SqlServerStandIn
{
	public partial class Session
	{
		private const string SqlPath = @"C:\Program Files\Microsoft SQL Server\MSSQL10.MSSQLSERVER\MSSQL";
		private const string TempPath = @"C:\Windows\Temp";
		private static readonly Dictionary<string, List<LogRecordInfo>> s_logs = new Dictionary<string, List<LogRecordInfo>>();

		/// <summary>
		/// Runs a list of statements; IF runs or skips the next statement (or BEGIN ... END block),
		/// ELSE the one after it.
		/// </summary>
		private void statements(List<string> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (!firstWord(list[i]).Equals("IF", StringComparison.OrdinalIgnoreCase))
				{
					Statement(list[i]);
					continue;
				}
				Sql q = new Sql(list[i], 0, list[i].Length, this);
				q.Expect("IF");
				bool cond = q.Cond();
				i = block(list, i + 1, cond);
				if (i + 1 < list.Count && firstWord(list[i + 1]).Equals("ELSE", StringComparison.OrdinalIgnoreCase))
					i = block(list, i + 2, !cond);
			}
		}

		private int block(List<string> list, int i, bool run)
		{
			if (i >= list.Count)
				return i;
			int end = i;
			string w = firstWord(list[i]).ToUpperInvariant();
			if (w == "BEGIN" && !Sql.Tokenize(list[i]).Skip(1).Any())
			{
				for (int depth = 0; end < list.Count; end++)
				{
					string x = list[end].Trim().ToUpperInvariant();
					if (x == "BEGIN") depth++;
					if (x == "END" && --depth == 0) break;
				}
				if (run) statements(list.GetRange(i + 1, Math.Max(0, end - i - 1)));
			}
			else if (w == "IF")
			{
				if (run) statements(list.GetRange(i, 1));
			}
			else if (run)
				Statement(list[i]);
			return end;
		}

		private static string firstWord(string s)
		{
			List<Tok> t = Sql.Tokenize(s);
			return t.Count > 0 ? t[0].Text : "";
		}

		/// <summary>
		/// One statement, between the statement-starting and -completed trace events.
		/// </summary>
		public void Statement(string stmt)
		{
			DateTime start = DateTime.Now;
			Srv.TraceEvent(this, 40, stmt, start, null);
			try { statement(stmt); }
			finally { Srv.TraceEvent(this, 41, stmt, start, DateTime.Now); }
		}

		private void statement(string stmt)
		{
			Sql q = new Sql(stmt, 0, stmt.Length, this);
			if (q.AtEnd) return;
			string kw = q.Peek().Text.ToUpperInvariant();
			switch (kw)
			{
				case "USE":
					{
						q.Next();
						string name = q.Name()[0];
						Database db = Srv.FindDb(name);
						if (db == null)
							throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
						if (db != Db)
						{
							flushDone(true);
							m_tds.EnvChange(1, db.Name, Db.Name);
							m_tds.Message(0xAB, 5701, 1, 0, "Changed database context to '" + db.Name + "'.");
							Db = db;
						}
						done(0, -1);
						return;
					}
				case "SELECT": Emit(q.Select(Source, m_fmtOnly)); return;
				// SET options other than FMTONLY are accepted and have no effect, and
				// IDENTITY_INSERT is only journaled; SQL Server applies them.
				case "SET":
					q.Next();
					if (q.Peek().Kind == TokKind.Var)
					{
						string v = q.Next().Text;
						q.Expect("=");
						m_vars[v] = q.Expr();
					}
					else if (q.Accept("FMTONLY"))
						m_fmtOnly = q.Accept("ON");
					else if (q.Peek().Is("IDENTITY_INSERT"))
						journal(stmt, -1);
					done(0, -1);
					return;
				case "DECLARE":
					q.Next();
					while (!q.AtEnd && q.Peek().Kind == TokKind.Var)
					{
						string v = q.Next().Text;
						q.Accept("AS");
						// The declared type is skipped, so the value is kept as computed and not
						// converted to that type as SQL Server would.
						q.Next();
						if (q.Accept("(")) while (q.Next().Text != ")") { }
						m_vars[v] = q.Accept("=") ? q.Expr() : DBNull.Value;
						q.Accept(",");
					}
					done(0, -1);
					return;
				case "PRINT":
					q.Next();
					Info(Convert.ToString(q.Expr()));
					return;
				case "CHECKPOINT": case "RECONFIGURE": case "RETURN": case "END": case "ELSE": case "GRANT":
					done(0, -1);
					return;
				case "BEGIN":
					q.Next();
					if (q.Accept("TRAN") || q.Accept("TRANSACTION")) BeginTran();
					done(0, -1);
					return;
				case "COMMIT":
					CommitTran(); done(0, -1); return;
				case "ROLLBACK":
					RollbackTran(); done(0, -1); return;
				case "EXEC": case "EXECUTE":
					{
						q.Next();
						if (q.Peek().Text == "(")
						{
							q.Next();
							string inner = Convert.ToString(q.Expr());
							q.Expect(")");
							statements(Sql.Split(inner));
							return;
						}
						if (q.Peek().Kind == TokKind.Var && q.Peek(1).Text == "=") { q.Next(); q.Next(); }
						string name = procName(q.Name());
						List<Arg> args = new List<Arg>();
						while (!q.AtEnd)
						{
							Arg a = new Arg();
							if (q.Peek().Kind == TokKind.Var && q.Peek(1).Text == "=") { a.Name = q.Next().Text; q.Next(); }
							a.Value = q.Peek().Kind == TokKind.Word && !q.Peek().Is("NULL") && !q.Peek().Is("DEFAULT") ? Sql.Unquote(q.Next().Text) : q.Accept("DEFAULT") ? null : q.Expr();
							a.Output = q.Accept("OUTPUT") || q.Accept("OUT");
							args.Add(a);
							if (!q.Accept(",")) break;
						}
						if (!q.AtEnd) throw q.Syntax();
						Proc(name, args);
						done(0xE0, -1);
						return;
					}
				case "DBCC":
					{
						q.Next();
						string name = q.Next().Text.ToUpperInvariant();
						List<object> args = new List<object>();
						if (q.Accept("("))
						{
							if (!q.Accept(")")) { do args.Add(q.Peek().Kind == TokKind.Word ? Sql.Unquote(q.Next().Text) : q.Expr()); while (q.Accept(",")); q.Expect(")"); }
						}
						dbcc(name, args, q.Accept("WITH") && q.Rest().ToUpperInvariant().Contains("TABLERESULTS"));
						return;
					}
				case "CREATE":
					if (q.Peek(1).Is("TABLE")) { createTable(q); return; }
					journal(stmt, -1);
					return;
				case "INSERT": insert(q, stmt); return;
				case "UPDATE": case "DELETE":
					{
						q.Next();
						q.Accept("FROM");
						Table t = findTable(q.Name());
						long count = -1;
						if (t != null)
						{
							// the SET list's values by column (the scripts set constants)
							Dictionary<int, object> set = kw == "UPDATE" ? new Dictionary<int, object>() : null;
							if (set != null && q.Accept("SET"))
								do
								{
									string c = Sql.Unquote(q.Next().Text);
									if (t.IndexOf(c) < 0) throw new SqlError(207, "Invalid column name '" + c + "'.");
									q.Expect("=");
									// The value is computed before any row is bound, so SET x = x
									// + 1 fails with invalid column name 207 here; SQL Server
									// evaluates it per row.
									set[t.IndexOf(c)] = q.Expr();
								} while (q.Accept(","));
							while (!q.AtEnd && !q.Peek().Is("WHERE")) q.Next();
							count = ChangeRows(t, q.Accept("WHERE") ? r => { int p = q.P; q.RowCols = t.Cols; q.Row = r; bool m = q.Cond(); q.P = p; return m; } : (Func<object[], bool>)(r => true), set);
						}
						journal(stmt, count);
						return;
					}
				case "DROP": case "TRUNCATE":
					{
						q.Next();
						if (q.Accept("TABLE"))
						{
							List<string> name = q.Name();
							Table t = findTable(name);
							if (t != null)
							{
								lock (Srv)
								{
									if (kw == "DROP") dbOf(name).Tables.Remove(t.Name);
									else t.Rows.Clear();
								}
								done(0, -1);
								return;
							}
						}
						// DROP or TRUNCATE of a table not created here is journaled and succeeds,
						// where SQL Server reports that the object does not exist.
						journal(stmt, -1);
						return;
					}
				case "ALTER": journal(stmt, -1); return;
			}
			throw new SqlError(2812, "Statement not supported by the SQL Server stand-in: " + stmt);
		}

		private void journal(string stmt, long rows)
		{
			Srv.Journal(this, stmt, rows);
			done(0, rows);
		}

		private static string procName(List<string> parts)
		{
			return parts[parts.Count - 1].ToLowerInvariant();
		}

		private Database dbOf(List<string> name)
		{
			if (name.Count >= 3 && name[0] != "")
				return Srv.FindDb(name[0]) ?? throwNoDb(name[0]);
			return Db;
		}

		private static Database throwNoDb(string name)
		{
			throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
		}

		private Table findTable(List<string> name)
		{
			Table t;
			lock (Srv)
				return dbOf(name).Tables.TryGetValue(name[name.Count - 1], out t) ? t : null;
		}

		private void createTable(Sql q)
		{
			q.Next(); q.Next();
			List<string> name = q.Name();
			Table t = new Table { Name = name[name.Count - 1] };
			q.Expect("(");
			while (!q.AtEnd && q.Peek().Text != ")")
			{
				Tok first = q.Peek();
				// Constraints, defaults and computed columns are skipped, so a column declared
				// with AS is not added and no key or check is enforced.
				bool constraint = new[] { "CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX" }.Any(w => first.Is(w));
				Col col = null;
				if (!constraint)
				{
					string cn = Sql.Unquote(q.Next().Text);
					if (!q.Peek().Is("AS"))
					{
						int st = q.Peek().Pos;
						q.Name();
						if (q.Peek().Text == "(") while (q.Next().Text != ")") { }
						col = new Col(cn, SqlType.FromSql(q.Text.Substring(st, q.Toks[q.P - 1].End - st)));
						t.Cols.Add(col);
					}
				}
				for (int depth = 0; !q.AtEnd && !(depth == 0 && (q.Peek().Text == "," || q.Peek().Text == ")")); q.P++)
				{
					if (q.Peek().Text == "(") depth++;
					if (q.Peek().Text == ")") depth--;
					if (col != null && q.Peek().Is("IDENTITY")) col.Identity = true;
				}
				q.Accept(",");
			}
			q.Expect(")");
			lock (Srv)
			{
				Database db = dbOf(name);
				if (db.Tables.ContainsKey(t.Name))
					throw new SqlError(2714, "There is already an object named '" + t.Name + "' in the database.");
				db.Tables.Add(t.Name, t);
			}
			Created(t);
			done(0, -1);
		}

		/// <summary>
		/// INSERT BULK names the target of the next bulk load; INSERT ... VALUES adds rows to a table
		/// created here, or is a statement of an undo/redo script (journal, no row count).
		/// </summary>
		private void insert(Sql q, string stmt)
		{
			q.Next();
			if (q.Accept("BULK"))
			{
				m_bulkTarget = findTable(q.Name());
				if (m_bulkTarget == null)
					throw new SqlError(208, "Invalid object name '" + q.Toks[1].Text + "'.");
				done(0, -1);
				return;
			}
			q.Accept("INTO");
			Table t = findTable(q.Name());
			List<string> cols = new List<string>();
			if (q.Accept("("))
			{
				do cols.Add(Sql.Unquote(q.Next().Text)); while (q.Accept(","));
				q.Expect(")");
			}
			// INSERT ... SELECT or EXEC is only journaled and adds no rows, even to a table
			// created here.
			if (!q.Accept("VALUES"))
			{
				journal(stmt, -1);
				return;
			}
			List<object[]> rows = new List<object[]>();
			do
			{
				q.Expect("(");
				List<object> vals = new List<object>();
				do vals.Add(q.Expr()); while (q.Accept(","));
				q.Expect(")");
				rows.Add(vals.ToArray());
			} while (q.Accept(","));
			if (t == null)
			{
				journal(stmt, -1);
				return;
			}
			if (cols.Count == 0)
				cols = t.Cols.Where(c => !c.Identity).Select(c => c.Name).ToList();
			foreach (object[] vals in rows)
			{
				object[] row = t.Cols.Select(c => (object)DBNull.Value).ToArray();
				// A count mismatch between columns and values is not reported, and the loop stops
				// at the shorter list; SQL Server raises an error.
				for (int i = 0; i < cols.Count && i < vals.Length; i++)
				{
					int ix = t.IndexOf(cols[i]);
					if (ix < 0) throw new SqlError(207, "Invalid column name '" + cols[i] + "'.");
					row[ix] = vals[i];
				}
				for (int i = 0; i < t.Cols.Count; i++)
					if (t.Cols[i].Identity && !cols.Contains(t.Cols[i].Name, StringComparer.OrdinalIgnoreCase))
						lock (Srv) row[i] = t.Rows.Select(x => x[i] is DBNull ? 0L : Convert.ToInt64(x[i])).DefaultIfEmpty(0L).Max() + 1;
				AddRow(t, row);
			}
			done(0, rows.Count);
		}

		// ---- system tables and table-valued functions ----
		public Result Source(List<string> name, List<object> args)
		{
			string n = name[name.Count - 1].ToLowerInvariant();
			switch (n)
			{
				case "sysdatabases":
					{
						Result r = new Result("name", SqlType.NVarChar(128), "dbid", SqlType.Int, "status", SqlType.Int, "crdate", SqlType.DateTime,
							"cmptlevel", SqlType.Int, "filename", SqlType.NVarChar(260), "version", SqlType.Int);
						foreach (Database d in Srv.Databases)
							r.Add(d.Name, d.Id, 0, d.DataFile == null ? Srv.Started : File.GetCreationTime(d.DataFile), 100, d.DataFile ?? "", dbVersion(d));
						return r;
					}
				case "sysobjects":
					{
						Result r = new Result("name", SqlType.NVarChar(128), "id", SqlType.Int, "xtype", SqlType.NVarChar(2), "type", SqlType.NVarChar(2), "uid", SqlType.Int);
						Database db = dbOf(name);
						lock (Srv)
						{
							foreach (Table t in db.Tables.Values)
								r.Add(t.Name, objectId(t.Name), "U", "U", 1);
							if (db.Id == 1)
								foreach (string p in Srv.ExtendedProcs.Keys)
									r.Add(p, objectId(p), "X", "X", 1);
						}
						return r;
					}
				case "sysfiles":
					{
						Result r = new Result("fileid", SqlType.Int, "groupid", SqlType.Int, "size", SqlType.Int, "maxsize", SqlType.Int, "growth", SqlType.Int,
							"status", SqlType.Int, "perf", SqlType.Int, "name", SqlType.NVarChar(128), "filename", SqlType.NVarChar(260));
						Database db = dbOf(name);
						foreach (string file in new[] { db.DataFile, db.LogFile })
						{
							if (file == null) continue;
							FileHeaderRow h = fileHeader(file);
							r.Add(h.FileID, h.FileGroupID, (int)(new FileInfo(file).Length / 8192), h.MaxSize, h.Growth, (h.FileGroupID == 0 ? 0x42 : 0x2) | (int)(h.Status & DbFileStatus.IsGrowthRelative),
								0, db.Files.First(f => f.FileID == h.FileID).LogicalName, file);
						}
						return r;
					}
				case "sysprocesses":
					{
						Result r = new Result("spid", SqlType.Int, "login_time", SqlType.DateTime, "uid", SqlType.Int, "hostname", SqlType.NVarChar(128),
							"program_name", SqlType.NVarChar(128), "nt_domain", SqlType.NVarChar(128), "nt_username", SqlType.NVarChar(128),
							"loginame", SqlType.NVarChar(128), "dbid", SqlType.Int, "status", SqlType.NVarChar(30), "cmd", SqlType.NVarChar(16));
						lock (Srv)
							foreach (Session s in Srv.Sessions)
								r.Add(s.Spid, s.LoginTime, 1, s.Host, s.App, "", "", s.Login, s.Db.Id, s == this ? "runnable" : "sleeping", s == this ? "SELECT" : "AWAITING COMMAND");
						return r;
					}
				case "fn_virtualfilestats":
					{
						int dbid = Convert.ToInt32(args[0]), fileid = Convert.ToInt32(args[1]);
						Database db = Srv.FindDb(dbid);
						Result r = new Result("DbId", SqlType.Int, "FileId", SqlType.Int, "TimeStamp", SqlType.BigInt, "NumberReads", SqlType.BigInt,
							"BytesRead", SqlType.BigInt, "NumberWrites", SqlType.BigInt, "BytesWritten", SqlType.BigInt, "FileHandle", SqlType.VarBinary(8));
						if (db != null && (fileid == 1 && db.DataFile != null || fileid == 2 && db.LogFile != null))
						{
							byte[] h = BitConverter.GetBytes((long)Server.Handle(dbid, fileid));
							Array.Reverse(h);
							r.Add(dbid, fileid, (long)(DateTime.Now - Srv.Started).TotalMilliseconds, 0L, 0L, 0L, 0L, h);
						}
						return r;
					}
				case "fn_trace_getinfo":
					{
						Result r = new Result("traceid", SqlType.Int, "property", SqlType.Int, "value", SqlType.NVarChar(256));
						int id = args.Count > 0 && !(args[0] is DBNull) ? Convert.ToInt32(args[0]) : 0;
						lock (Srv)
							foreach (Trace t in Srv.Traces.Where(x => id == 0 || x.Id == id))
							{
								r.Add(t.Id, 1, t.Options.ToString());
								r.Add(t.Id, 2, null);
								r.Add(t.Id, 3, null);
								r.Add(t.Id, 4, null);
								r.Add(t.Id, 5, t.Status.ToString());
							}
						return r;
					}
			}
			Table tab = findTable(name);
			if (tab == null)
				throw new SqlError(208, "Invalid object name '" + String.Join(".", name) + "'.");
			lock (Srv)
				return tab.ToResult();
		}

		/// <summary>
		/// Object ids are a hash of the lower-cased name, not ids stored when objects are created.
		/// </summary>
		private static int objectId(string name)
		{
			int h = 0;
			foreach (char c in name.ToLowerInvariant()) h = h * 31 + c;
			return (h & 0x3FFFFFFF) | 0x10000;
		}

		/// <summary>
		/// dbi_version of the boot page, as the library reads it.
		/// </summary>
		private static int dbVersion(Database d)
		{
			return d.Info == null ? 655 : d.Info.Version;
		}

		/// <summary>
		/// Row 0 of page 0 of a database file (file id, filegroup, maximum size, growth, status).
		/// </summary>
		private static FileHeaderRow fileHeader(string path)
		{
			return new FileHeaderRow(new Page(readFile(path, 0, Page.Size)).GetRow(0));
		}

		// ---- scalar functions ----
		public object Function(string name, List<object> a)
		{
			Func<int, object> arg = i => i < a.Count ? a[i] : DBNull.Value;
			switch (name)
			{
				case "DB_ID":
					{
						Database d = a.Count == 0 ? Db : Srv.FindDb(Convert.ToString(arg(0)));
						// DB_ID returns smallint here; SQL Server's DB_ID returns int.
						return d == null ? DBNull.Value : (object)(short)d.Id;
					}
				case "DB_NAME":
					{
						Database d = a.Count == 0 ? Db : Srv.FindDb(Convert.ToInt32(arg(0)));
						return d == null ? DBNull.Value : (object)d.Name;
					}
				case "OBJECT_ID":
					{
						Sql n = new Sql(Convert.ToString(arg(0)), 0, Convert.ToString(arg(0)).Length, this);
						List<string> parts = n.Name();
						Database d = parts.Count >= 3 && parts[0] != "" ? Srv.FindDb(parts[0]) : Db;
						string obj = parts[parts.Count - 1];
						if (d == null) return DBNull.Value;
						lock (Srv)
							return d.Tables.ContainsKey(obj) || d.Id == 1 && Srv.ExtendedProcs.ContainsKey(obj) ? (object)objectId(obj) : DBNull.Value;
					}
				case "DATABASEPROPERTY": case "DATABASEPROPERTYEX":
					{
						Database d = Srv.FindDb(Convert.ToString(arg(0)));
						if (d == null) return DBNull.Value;
						switch (Convert.ToString(arg(1)).ToLowerInvariant())
						{
							case "recovery": return d.Id == 1 ? "SIMPLE" : "FULL";
							case "status": return "ONLINE";
							case "updateability": return "READ_WRITE";
							case "version": return dbVersion(d);
							case "collation": return "SQL_Latin1_General_CP1_CI_AS";
							case "isautoshrink": return d.Info != null && (d.Info.Status & DbSysStatus.IsAutoShrink) != 0 ? 1 : 0;
						}
						return DBNull.Value;
					}
				case "SERVERPROPERTY":
					switch (Convert.ToString(arg(0)).ToLowerInvariant())
					{
						case "productversion": return Server.Version;
						case "productlevel": return "RTM";
						case "edition": return "Developer Edition";
						case "engineedition": return 3;
						case "machinename": case "servername": return Environment.MachineName;
						case "collation": return "SQL_Latin1_General_CP1_CI_AS";
						case "isintegratedsecurityonly": case "isclustered": return 0;
					}
					return DBNull.Value;
				// Role and group checks always give 1 here, whatever the login.
				case "IS_SRVROLEMEMBER": case "IS_MEMBER": return 1;
				case "COALESCE": case "ISNULL": return a.FirstOrDefault(v => !(v is DBNull)) ?? DBNull.Value;
				case "GETDATE": case "CURRENT_TIMESTAMP": return DateTime.Now;
				case "FILEGROUP_NAME": return Convert.ToInt32(arg(0)) == 1 ? "PRIMARY" : (object)DBNull.Value;
				case "SUSER_SNAME": case "SUSER_NAME": case "USER_NAME": return Login;
				case "HOST_NAME": return Host;
				case "APP_NAME": return App;
			}
			throw new SqlError(195, "'" + name + "' is not a recognized built-in function name.");
		}

		// ---- procedures ----
		private static object argv(List<Arg> args, int i, string name)
		{
			Arg a = args.FirstOrDefault(x => x.Name != null && String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
			if (a == null && i < args.Count && args[i].Name == null) a = args[i];
			if (a == null && i < args.Count && args.All(x => x.Name == null || !x.Name.StartsWith("@"))) a = args[i];
			return a == null || a.Value == null ? DBNull.Value : a.Value;
		}

		private void requireAgent(string name)
		{
			lock (Srv)
				if (!Srv.ExtendedProcs.ContainsKey(name))
					throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
		}

		/// <summary>
		/// A procedure by name; returns its return status.
		/// </summary>
		public int Proc(string name, List<Arg> args)
		{
			Func<int, string, object> v = (i, n) => argv(args, i, n);
			switch (name)
			{
				case "xp_msver":
					{
						Result r = new Result("Index", SqlType.Int, "Name", SqlType.NVarChar(128), "Internal_Value", SqlType.Int, "Character_Value", SqlType.NVarChar(256));
						object[][] all = {
							new object[] { 1, "ProductName", null, "Microsoft SQL Server" },
							new object[] { 2, "ProductVersion", 655360, Server.Version },
							new object[] { 3, "Language", 1033, "English (United States)" },
							new object[] { 4, "Platform", null, "NT INTEL X86" },
							new object[] { 5, "Comments", null, "NT INTEL X86" },
							new object[] { 6, "CompanyName", null, "Microsoft Corporation" },
							new object[] { 7, "FileDescription", null, "SQL Server Windows NT" },
							new object[] { 8, "FileVersion", null, "2007.0100.1600.022" },
							new object[] { 13, "ProcessorCount", Environment.ProcessorCount, Environment.ProcessorCount.ToString() } };
						string filter = args.Count > 0 ? Convert.ToString(v(0, "@optname")) : null;
						foreach (object[] row in all)
							if (filter == null || String.Equals((string)row[1], filter, StringComparison.OrdinalIgnoreCase))
								r.Add(row);
						Emit(r);
						return 0;
					}
				case "sp_server_info":
					{
						Result r = new Result("attribute_id", SqlType.Int, "attribute_name", SqlType.NVarChar(60), "attribute_value", SqlType.NVarChar(255));
						object[][] all = {
							new object[] { 1, "DBMS_NAME", "Microsoft SQL Server" },
							new object[] { 2, "DBMS_VER", "Microsoft SQL Server 2008 - " + Server.Version },
							new object[] { 10, "OWNER_TERM", "owner" },
							new object[] { 11, "TABLE_TERM", "table" },
							new object[] { 12, "MAX_OWNER_NAME_LENGTH", "128" },
							new object[] { 16, "IDENTIFIER_CASE", "MIXED" },
							new object[] { 18, "COLLATION_SEQ", "charset=iso_1 sort_order=nocase_iso charset_num=1 sort_order_num=52" } };
						foreach (object[] row in all)
							if (args.Count == 0 || Convert.ToInt32(v(0, "@attribute_id")) == (int)row[0])
								r.Add(row);
						Emit(r);
						return 0;
					}
				case "sp_helpextendedproc":
					{
						Result r = new Result("name", SqlType.NVarChar(128), "dll", SqlType.NVarChar(255));
						string fn = args.Count > 0 ? Convert.ToString(v(0, "@funcname")) : null;
						lock (Srv)
						{
							if (fn != null && !Srv.ExtendedProcs.ContainsKey(fn))
								throw new SqlError(15001, "Object '" + fn + "' does not exist or is not a valid object for this operation.");
							foreach (var p in Srv.ExtendedProcs.Where(x => fn == null || x.Key.Equals(fn, StringComparison.OrdinalIgnoreCase)))
								r.Add(p.Key, p.Value);
						}
						Emit(r);
						return 0;
					}
				case "sp_addextendedproc":
					{
						string fn = Convert.ToString(v(0, "@functname")), dll = Convert.ToString(v(1, "@dllname"));
						lock (Srv)
						{
							if (Srv.ExtendedProcs.ContainsKey(fn))
								throw new SqlError(2714, "There is already an object named '" + fn + "' in the database.");
							Srv.ExtendedProcs[fn] = dll;
						}
						return 0;
					}
				case "sp_dropextendedproc":
					{
						string fn = Convert.ToString(v(0, "@functname"));
						lock (Srv)
							if (!Srv.ExtendedProcs.Remove(fn))
								throw new SqlError(3701, "Cannot drop the procedure '" + fn + "', because it does not exist or you do not have permission.");
						return 0;
					}
				case "sp_configure":
					{
						// Every option reports minimum 0, maximum 1 and equal config and run
						// values, and a new value takes effect at once without a range check; SQL
						// Server has per-option limits and waits for RECONFIGURE.
						Result r = new Result("name", SqlType.NVarChar(35), "minimum", SqlType.Int, "maximum", SqlType.Int, "config_value", SqlType.Int, "run_value", SqlType.Int);
						string opt = args.Count > 0 ? Convert.ToString(v(0, "@configname")) : "";
						lock (Srv)
						{
							List<string> keys = Srv.Config.Keys.Where(k => k.StartsWith(opt, StringComparison.OrdinalIgnoreCase)).ToList();
							if (keys.Count == 0)
								throw new SqlError(15123, "The configuration option '" + opt + "' does not exist, or it may be an advanced option.");
							if (args.Count > 1)
							{
								int old = Srv.Config[keys[0]];
								Srv.Config[keys[0]] = Convert.ToInt32(v(1, "@configvalue"));
								Info("Configuration option '" + keys[0] + "' changed from " + old + " to " + Srv.Config[keys[0]] + ". Run the RECONFIGURE statement to install.");
								return 0;
							}
							foreach (string k in keys)
								r.Add(k, 0, 1, Srv.Config[k], Srv.Config[k]);
						}
						Emit(r);
						return 0;
					}
				case "xp_instance_regread": case "xp_regread":
					{
						string key = Convert.ToString(v(1, "@key")) + "\\" + Convert.ToString(v(2, "@value_name"));
						Result r = new Result("Value", SqlType.NVarChar(128), "Data", SqlType.NVarChar(512));
						if (key.EndsWith(@"Setup\SQLPath", StringComparison.OrdinalIgnoreCase)) r.Add("SQLPath", SqlPath);
						else if (key.EndsWith(@"Setup\SQLBinRoot", StringComparison.OrdinalIgnoreCase)) r.Add("SQLBinRoot", SqlPath + @"\Binn");
						else if (key.Equals(@"Environment\Temp", StringComparison.OrdinalIgnoreCase)) r.Add("Temp", @"%SystemRoot%\Temp");
						Emit(r);
						return 0;
					}
				case "xp_cmdshell": Emit(cmdShell(Convert.ToString(v(0, "@command")))); return 0;
				case "xp_fileexist":
					{
						string path = Convert.ToString(v(0, "@filename")).TrimEnd('\\');
						bool dir = isServerDir(path);
						Result r = new Result("File Exists", SqlType.Int, "File is a Directory", SqlType.Int, "Parent Directory Exists", SqlType.Int);
						r.Add(!dir && File.Exists(Srv.LocalPath(path)) ? 1 : 0, dir ? 1 : 0, 1);
						Emit(r);
						return 0;
					}
				case "xp_qlr_version":
					requireAgent(name);
					Emit(new Result("Name", SqlType.NVarChar(64), "Value", SqlType.NVarChar(64)).Add("Version", "1.10").Add("Platform", "X86"));
					return 0;
				case "xp_qlr_logfile":
					{
						requireAgent(name);
						object f = v(0, "@file");
						string file = f is byte[] ? Encoding.Unicode.GetString((byte[])f) : Convert.ToString(f);
						Result r = new Result("Handle", SqlType.Int);
						foreach (Database d in Srv.Databases)
						{
							if (d.LogFile != null && String.Equals(d.LogFile, file, StringComparison.OrdinalIgnoreCase)) r.Add(Server.Handle(d.Id, 2));
							if (d.DataFile != null && String.Equals(d.DataFile, file, StringComparison.OrdinalIgnoreCase)) r.Add(Server.Handle(d.Id, 1));
						}
						Emit(r);
						return 0;
					}
				case "xp_qlr_loginfo": requireAgent(name); logInfo(args); return 0;
				case "xp_qlr_logread": requireAgent(name); logRead(args); return 0;
				case "sp_tablecollations_100": case "sp_tablecollations_90": case "sp_tablecollations":
					{
						Sql n = new Sql(Convert.ToString(v(0, "@object")), 0, Convert.ToString(v(0, "@object")).Length, this);
						Table t = findTable(n.Name());
						Result r = new Result("colid", SqlType.Int, "name", SqlType.NVarChar(128), "tds_collation", SqlType.VarBinary(5), "collation_name", SqlType.NVarChar(128));
						if (t != null)
							for (int i = 0; i < t.Cols.Count; i++)
								r.Add(i + 1, t.Cols[i].Name, t.Cols[i].Type.Tds == 0xE7 ? TdsStream.Collation : null, null);
						Emit(r);
						return 0;
					}
				case "sp_trace_create":
					{
						Trace t = new Trace { Options = Convert.ToInt32(v(1, "@options")) };
						lock (Srv)
						{
							t.Id = Srv.Traces.Count == 0 ? 1 : Srv.Traces.Max(x => x.Id) + 1;
							Srv.Traces.Add(t);
						}
						Arg id = args.FirstOrDefault(a => a.Output) ?? args[0];
						id.Value = t.Id;
						return 0;
					}
				case "sp_trace_setevent": case "sp_trace_setfilter": case "sp_trace_setstatus":
					lock (Srv)
					{
						Trace t = Srv.Traces.FirstOrDefault(x => x.Id == Convert.ToInt32(v(0, "@traceid")));
						if (t == null) return 9;
						if (name == "sp_trace_setevent")
						{
							int ev = Convert.ToInt32(v(1, "@eventid")), col = Convert.ToInt32(v(2, "@columnid"));
							if (!t.Events.ContainsKey(ev)) t.Events[ev] = new HashSet<int>();
							if (Convert.ToBoolean(v(3, "@on"))) t.Events[ev].Add(col); else t.Events[ev].Remove(col);
						}
						else if (name == "sp_trace_setfilter")
							t.Filters.Add(new[] { v(1, "@columnid"), v(2, "@logical_operator"), v(3, "@comparison_operator"), v(4, "@value") });
						else
						{
							int st = Convert.ToInt32(v(1, "@status"));
							if (st == 2) Srv.Traces.Remove(t);
							t.Status = st;
							System.Threading.Monitor.PulseAll(Srv);
						}
						return 0;
					}
				case "sp_trace_generateevent":
					{
						int ev = Convert.ToInt32(v(0, "@eventid"));
						if (ev < 82 || ev > 91) return 3;
						Srv.TraceEvent(this, ev, Convert.ToString(v(1, "@userinfo")), DateTime.Now, DateTime.Now);
						return 0;
					}
				case "sp_trace_getdata": traceData(Convert.ToInt32(v(0, "@traceid"))); return 0;
				// These procedures are only journaled, so renames, bindings and new types have no
				// effect here.
				case "sp_rename": case "sp_bindefault": case "sp_unbindefault": case "sp_bindrule": case "sp_unbindrule": case "sp_addtype":
					Srv.Journal(this, "EXEC " + name + " " + String.Join(", ", args.Select(a => DbValue(a.Value))), -1);
					return 0;
				// The OLE automation procedures do nothing and set no output parameters, so
				// sp_OACreate yields no object token.
				case "sp_oacreate": case "sp_oamethod": case "sp_oasetproperty": case "sp_oagetproperty": case "sp_oadestroy": case "sp_oageterrorinfo":
					return 0;
			}
			throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
		}

		private static string DbValue(object v)
		{
			if (v == null || v is DBNull) return "NULL";
			if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
			if (v is string) return "N'" + ((string)v).Replace("'", "''") + "'";
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		private static bool isServerDir(string path)
		{
			return new[] { SqlPath, SqlPath + @"\Binn", TempPath }.Any(p => String.Equals(p, path, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// xp_cmdshell: echo (with %TEMP% and %SystemRoot% expanded) and del of a file the server
		/// keeps; output lines, then a NULL row.
		/// </summary>
		private Result cmdShell(string cmd)
		{
			Result r = new Result("output", SqlType.NVarChar(255));
			string c = cmd.Trim();
			// Only echo and del are carried out; every other command gets the not-recognised line
			// instead of running.
			if (c.StartsWith("echo ", StringComparison.OrdinalIgnoreCase))
				r.Add(c.Substring(5).Replace("%TEMP%", TempPath).Replace("%TMP%", TempPath).Replace("%SystemRoot%", @"C:\Windows").Trim());
			else if (c.StartsWith("del ", StringComparison.OrdinalIgnoreCase))
			{
				string local = Srv.LocalPath(c.Substring(4).Trim().Trim('"'));
				if (File.Exists(local)) File.Delete(local);
				else r.Add("Could Not Find " + c.Substring(4).Trim().Trim('"'));
			}
			else
				r.Add("'" + c.Split(' ')[0] + "' is not recognized as an internal or external command, operable program or batch file.");
			r.Add(new object[] { null });
			return r;
		}

		/// <summary>
		/// A file-move script of the agent install (a byte string saved to a file with ADODB.Stream
		/// SaveToFile): the longest binary literal is the content, the literal naming a path the file.
		/// </summary>
		private void saveFileScript(string text)
		{
			List<Tok> toks = Sql.Tokenize(text);
			byte[] data = toks.Where(t => t.Kind == TokKind.Hex).Select(t => Sql.HexBytes(t.Text)).OrderByDescending(b => b.Length).FirstOrDefault() ?? new byte[0];
			string file = toks.Where(t => t.Kind == TokKind.Str || t.Kind == TokKind.Hex)
				.Select(t => t.Kind == TokKind.Str ? Sql.Unquote(t.Text) : Encoding.Unicode.GetString(Sql.HexBytes(t.Text)))
				.LastOrDefault(s => s.Length < 300 && s.Contains(":\\"));
			if (file == null)
				throw new SqlError(50000, "SaveToFile script without a file name.");
			string local = Srv.LocalPath(file);
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			File.WriteAllBytes(local, data);
			done(0, -1);
		}

		// ---- log reading ----
		private List<LogRecordInfo> logRecords(Database db)
		{
			if (db.LogFile == null)
				throw new SqlError(9004, "An error occurred while processing the log for database '" + db.Name + "'.");
			lock (s_logs)
			{
				// a log that has grown since it was read is read again
				string key = db.LogFile + "|" + new FileInfo(db.LogFile).Length;
				List<LogRecordInfo> list;
				if (!s_logs.TryGetValue(key, out list))
					s_logs[key] = list = LogFile.AllRecords(db.LogFile);
				return list;
			}
		}

		private Database dbArg(List<object> args)
		{
			if (args.Count == 0) return Db;
			object a = args[0];
			Database d = a is int || a is long ? Srv.FindDb(Convert.ToInt32(a)) : Srv.FindDb(Convert.ToString(a));
			return d ?? throwNoDb(Convert.ToString(a));
		}

		private void dbcc(string name, List<object> args, bool tableResults)
		{
			switch (name)
			{
				case "LOGINFO":
					{
						Database db = dbArg(args);
						Result r = new Result("FileId", SqlType.Int, "FileSize", SqlType.BigInt, "StartOffset", SqlType.BigInt, "FSeqNo", SqlType.Int,
							"Status", SqlType.Int, "Parity", SqlType.Int, "CreateLSN", SqlType.Decimal(25, 0));
						if (db.LogFile != null)
						{
							int fileId = fileHeader(db.LogFile).FileID;
							foreach (Vlf v in LogFile.ReadVlfs(db.LogFile))
								r.Add(fileId, v.FileSize, v.StartOffset, (int)v.SeqNo, v.Status, v.Parity, 0m);
						}
						Emit(r);
						return;
					}
				case "LOG":
					{
						Database db = dbArg(args);
						decimal from = 0;
						for (int i = 2; i + 1 < args.Count; i += 2)
							if (String.Equals(Convert.ToString(args[i]), "lsn", StringComparison.OrdinalIgnoreCase))
								from = LogRecordInfo.Key(Convert.ToString(args[i + 1]).Replace("0x", ""));
						Result r = new Result("Current LSN", SqlType.NVarChar(23), "Operation", SqlType.NVarChar(31), "Context", SqlType.NVarChar(31),
							"Transaction ID", SqlType.NVarChar(14), "Log Record Length", SqlType.Int, "Previous LSN", SqlType.NVarChar(23),
							"RowLog Contents 0", SqlType.VarBinary(-1), "RowLog Contents 1", SqlType.VarBinary(-1), "RowLog Contents 2", SqlType.VarBinary(-1),
							"RowLog Contents 3", SqlType.VarBinary(-1), "RowLog Contents 4", SqlType.VarBinary(-1), "Log Record", SqlType.VarBinary(-1));
						foreach (LogRecordInfo rec in logRecords(db))
						{
							if (LogRecordInfo.Key(rec.Lsn) < from || rec.Data.Length < 24)
								continue;
							byte[] d = rec.Data;
							LogOperation op = (LogOperation)d[22];
							// The RowLog Contents columns are always NULL here, unlike SQL
							// Server's DBCC LOG, which fills them.
							r.Add(rec.Lsn, Enum.IsDefined(typeof(LogOperation), op) ? op.ToString() : "LOP_" + d[22], "LCX_" + d[23],
								String.Format("{0:x4}:{1:x8}", BitConverter.ToUInt16(d, 20), BitConverter.ToUInt32(d, 16)), d.Length,
								String.Format("{0:x8}:{1:x8}:{2:x4}", BitConverter.ToUInt32(d, 4), BitConverter.ToUInt32(d, 8), BitConverter.ToUInt16(d, 12)), null, null, null, null, null, d);
						}
						Emit(r);
						return;
					}
				case "PAGE": dbccPage(args, tableResults); return;
				case "TRACEON": case "TRACEOFF": case "FREEPROCCACHE": case "DROPCLEANBUFFERS":
					done(0, -1);
					return;
			}
			if (args.Count == 1 && String.Equals(Convert.ToString(args[0]), "FREE", StringComparison.OrdinalIgnoreCase))
			{
				done(0, -1);
				return;
			}
			throw new SqlError(2526, "Incorrect DBCC statement: DBCC " + name + " is not supported by the SQL Server stand-in.");
		}

		private static byte[] readFile(string path, long off, int size)
		{
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (off < 0 || off >= fs.Length)
					throw new SqlError(50000, "Offset " + off + " is outside the file.");
				byte[] b = new byte[Math.Min(size, fs.Length - off)];
				fs.Position = off;
				fs.Read(b, 0, b.Length);
				return b;
			}
		}

		/// <summary>
		/// DBCC PAGE (db, file, page[, printopt]): the page's memory dump, 16 bytes a line
		/// ("00000000:   01010400 00820001 ... †text"), as rows WITH TABLERESULTS, else as messages.
		/// </summary>
		private void dbccPage(List<object> args, bool tableResults)
		{
			Database db = dbArg(args);
			// Only file 1 is read, and the print option is ignored, so the output is always a bare
			// memory dump without the header sections SQL Server prints.
			if (args.Count < 3 || Convert.ToInt32(args[1]) != 1 || db.DataFile == null)
				throw new SqlError(8968, "Table error: DBCC PAGE needs database, file 1 and a page number.");
			byte[] page = readFile(db.DataFile, Convert.ToInt64(args[2]) * 8192, 8192);
			Result r = new Result("ParentObject", SqlType.NVarChar(255), "Object", SqlType.NVarChar(255), "Field", SqlType.NVarChar(255), "VALUE", SqlType.NVarChar(255));
			for (int i = 0; i < page.Length; i += 16)
			{
				StringBuilder sb = new StringBuilder(i.ToString("X8") + ":   ");
				for (int j = 0; j < 16; j++)
					sb.Append(page[i + j].ToString("X2") + (j % 4 == 3 ? " " : ""));
				sb.Append("\u2020");
				for (int j = 0; j < 16; j++)
					sb.Append(page[i + j] >= 32 && page[i + j] < 127 ? (char)page[i + j] : '.');
				if (tableResults) r.Add("DATA:", "Memory Dump @0x00000000", "", sb.ToString());
				else Info(sb.ToString());
			}
			if (tableResults) Emit(r);
			else done(0, -1);
		}

		/// <summary>
		/// xp_qlr_loginfo handle [, offset, full]: per virtual log file of the current pass its sequence
		/// number, used bytes, record count and first LSN (10 bytes).
		/// </summary>
		private void logInfo(List<Arg> args)
		{
			string path = Srv.FileOfHandle(Convert.ToInt32(argv(args, 0, "@handle")));
			long off = args.Count > 1 ? Convert.ToInt64(argv(args, 1, "@offset")) : -1;
			Result r = new Result("FSeqNo", SqlType.Int, "StartOffset", SqlType.BigInt, "UsedSize", SqlType.BigInt, "RecordCount", SqlType.BigInt, "FirstLSN", SqlType.VarBinary(10));
			foreach (Vlf v in LogFile.ReadVlfs(path))
			{
				if (off >= 0 && v.StartOffset != off) continue;
				List<LogBlock> blocks = LogFile.ReadBlocks(path, v);
				long used = blocks.Sum(b => (long)b.Raw.Length), count = 0;
				byte[] first = new byte[10];
				foreach (LogBlock b in blocks)
				{
					List<LogRecordInfo> recs = LogFile.Records(b);
					if (count == 0 && recs.Count > 0) first = recs[0].LsnBytes;
					count += recs.Count;
				}
				r.Add((int)v.SeqNo, v.StartOffset, used, count, first);
			}
			Emit(r);
		}

		/// <summary>
		/// xp_qlr_logread handle, offset, 1: the log blocks of the virtual log file at offset, one row
		/// each (sector bytes restored). Without the 1: one row per record (LSN, length, part 0, bytes).
		/// </summary>
		private void logRead(List<Arg> args)
		{
			int handle = Convert.ToInt32(argv(args, 0, "@handle"));
			string path = Srv.FileOfHandle(handle);
			long off = Convert.ToInt64(argv(args, 1, "@offset"));
			if (handle % 16 == 1)
			{
				// a data file: its raw bytes at offset (one page unless a size follows the mode)
				int size = args.Count > 3 ? Convert.ToInt32(argv(args, 3, "@size")) : 8192;
				Emit(new Result("Data", SqlType.VarBinary(-1)).Add(readFile(path, off, size)));
				return;
			}
			bool blocks = args.Count > 2 && Convert.ToInt32(argv(args, 2, "@mode")) == 1;
			Vlf vlf = LogFile.ReadVlfs(path).FirstOrDefault(v => v.StartOffset == off);
			if (vlf == null)
				throw new SqlError(50000, "No virtual log file at offset " + off + ".");
			Result r = blocks ? new Result("Data", SqlType.VarBinary(-1))
				: new Result("LSN", SqlType.VarBinary(10), "Length", SqlType.Int, "Part", SqlType.Int, "Data", SqlType.VarBinary(-1));
			foreach (LogBlock b in LogFile.ReadBlocks(path, vlf))
			{
				if (blocks) r.Add(LogFile.Restored(b));
				else
					foreach (LogRecordInfo rec in LogFile.Records(b))
						r.Add(rec.LsnBytes, rec.Data.Length, 0, rec.Data);
			}
			Emit(r);
		}

		/// <summary>
		/// sp_trace_getdata: rows (column id, length, bytes) of the trace's events as they happen,
		/// until the trace is stopped or closed.
		/// </summary>
		private void traceData(int id)
		{
			Result meta = new Result("ColumnId", SqlType.Int, "Length", SqlType.Int, "Data", SqlType.VarBinary(-1));
			flushDone(true);
			m_tds.ColMetadata(meta.Cols);
			long count = 0;
			while (true)
			{
				List<object[]> rows = new List<object[]>();
				lock (Srv)
				{
					Trace t = Srv.Traces.FirstOrDefault(x => x.Id == id);
					if (t == null || t.Status != 1 && t.Pending.Count == 0)
						break;
					if (t.Pending.Count == 0)
						Monitor.Wait(Srv, 1000);
					while (t.Pending.Count > 0) rows.Add(t.Pending.Dequeue());
				}
				foreach (object[] row in rows)
					m_tds.Row(meta.Cols, row);
				count += rows.Count;
				if (rows.Count > 0 && m_tds.HasOutput)
					m_tds.Flush(false);
			}
			done(0xC1, count);
		}
	}
}
