// Stand-in for SQL Server: the server's entry point and shared state (databases, created tables,
// registered extended procedures, file handles, traces, sessions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quest.DatabaseReader.SqlServer.PL;

namespace SqlServerStandIn
{
	public class Table
	{
		public string Name;
		public List<Col> Cols = new List<Col>();
		public List<object[]> Rows = new List<object[]>();

		public int IndexOf(string col)
		{
			return Cols.FindIndex(c => String.Equals(c.Name, col, StringComparison.OrdinalIgnoreCase));
		}

		public Result ToResult()
		{
			Result r = new Result();
			r.Cols.AddRange(Cols);
			r.Rows.AddRange(Rows);
			return r;
		}
	}

	public class Database
	{
		public int Id;
		public string Name, DataFile, LogFile;
		// boot page and file list (sysfiles1) of the data file, as the library reads them; null for master
		public DatabaseInfo Info;
		public List<DetachDataReader.DbFileInfo> Files;
		public Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// One trace of sp_trace_create: its events and columns, status and the events collected while
	/// it runs (rows of column id and bytes, as sp_trace_getdata returns them).
	/// </summary>
	public class Trace
	{
		public int Id, Status, Options;
		public Dictionary<int, HashSet<int>> Events = new Dictionary<int, HashSet<int>>();
		public List<object[]> Filters = new List<object[]>();
		public Queue<object[]> Pending = new Queue<object[]>();
	}

	public class Server
	{
		public string Folder;
		public List<Database> Databases = new List<Database>();
		public Dictionary<string, string> ExtendedProcs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, int> Config = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		public List<Trace> Traces = new List<Trace>();
		public List<Session> Sessions = new List<Session>();
		public readonly DateTime Started = DateTime.Now;
		public const string Version = "10.0.1600.22";
		private int m_nextSpid = 51;

		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: mono SqlServer.exe PORT DATA_FOLDER   (serves the .mdf/.ldf pairs of DATA_FOLDER on 127.0.0.1:PORT)");
				return 2;
			}
			Server server = new Server(Path.GetFullPath(args[1]));
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", databases: " + String.Join(", ", server.Databases.Select(d => d.Name)));
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Session s;
				lock (server)
				{
					s = new Session(server, client, server.m_nextSpid++);
					server.Sessions.Add(s);
				}
				Thread t = new Thread(s.Run);
				t.IsBackground = true;
				t.Start();
			}
		}

		/// <summary>
		/// master, then one database per primary data file of the folder, named after the file; its
		/// log is the .ldf whose name starts with that name (or the only .ldf of the folder).
		/// </summary>
		public Server(string folder)
		{
			Folder = folder;
			Databases.Add(new Database { Id = 1, Name = "master" });
			string[] logs = Directory.GetFiles(folder, "*.ldf");
			foreach (string mdf in Directory.GetFiles(folder, "*.mdf").OrderBy(f => f))
			{
				string name = Path.GetFileNameWithoutExtension(mdf);
				string log = logs.FirstOrDefault(l => Path.GetFileName(l).StartsWith(name, StringComparison.OrdinalIgnoreCase))
					?? (logs.Length == 1 ? logs[0] : null);
				DetachDataReader reader = new DetachDataReader();
				reader.Open(mdf, log == null ? new string[0] : new[] { log });
				Database db = new Database { Name = name, DataFile = mdf, LogFile = log, Info = reader.GetDatabaseInfo(), Files = reader.Files.ToList() };
				reader.Close();
				// the id the database had on its server (boot page), as the program reads it from the file
				db.Id = db.Info.DatabaseId;
				if (db.Id < 5 || FindDb(db.Id) != null)
					for (db.Id = 5; FindDb(db.Id) != null; db.Id++) { }
				Databases.Add(db);
			}
			foreach (string opt in new[] { "show advanced options", "Ole Automation Procedures", "xp_cmdshell" })
				Config[opt] = 0;
		}

		public Database FindDb(string name)
		{
			name = Sql.Unquote(name);
			return Databases.FirstOrDefault(d => String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public Database FindDb(int id)
		{
			return Databases.FirstOrDefault(d => d.Id == id);
		}

		/// <summary>
		/// File handle of the agent for a database file (fn_virtualfilestats): database id and file id.
		/// </summary>
		public static int Handle(int dbid, int fileid) { return 0x1000 + dbid * 16 + fileid; }

		public string FileOfHandle(int handle)
		{
			Database db = FindDb((handle - 0x1000) / 16);
			int fileid = (handle - 0x1000) % 16;
			if (db == null || handle < 0x1000 || fileid < 1 || fileid > 2)
				throw new SqlError(50000, "Invalid file handle " + handle + ".");
			return fileid == 1 ? db.DataFile : db.LogFile;
		}

		/// <summary>
		/// Local path for a server path the program names (C:\...\x.dll): kept under the folder's files\.
		/// </summary>
		public string LocalPath(string serverPath)
		{
			string rel = serverPath.Replace(":", "").Replace('\\', '/').Trim('/', '"', ' ');
			return Path.Combine(Folder, "files", rel);
		}

		/// <summary>
		/// Appends a statement of an undo/redo script to the journal.
		/// </summary>
		public void Journal(Session s, string stmt, long rows)
		{
			lock (this)
				File.AppendAllText(Path.Combine(Folder, "journal.sql"), String.Format("-- {0:yyyy-MM-dd HH:mm:ss} spid {1} [{2}] rows {3}{4}{5}{4}GO{4}",
					DateTime.Now, s.Spid, s.Db.Name, rows, Environment.NewLine, stmt), new UTF8Encoding(false));
		}

		/// <summary>
		/// Adds an event of a session to every running trace that asks for it.
		/// </summary>
		public void TraceEvent(Session s, int eventId, string text, DateTime start, DateTime? end)
		{
			lock (this)
			{
				foreach (Trace t in Traces)
				{
					HashSet<int> cols;
					if (t.Status != 1 || !t.Events.TryGetValue(eventId, out cols) || !passes(t, s, text))
						continue;
					t.Pending.Enqueue(new object[] { 65526, 2, BitConverter.GetBytes((short)eventId) });
					// the SPID goes with every event, whatever columns were asked for
					foreach (int c in cols.Union(new[] { 12 }).OrderBy(c => c))
					{
						byte[] data = traceColumn(s, c, text, start, end);
						if (data != null)
							t.Pending.Enqueue(new object[] { c, data.Length, data });
					}
					t.Pending.Enqueue(new object[] { 65522, 0, new byte[0] });
				}
				Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// The trace's filters (column, AND/OR, comparison, value): those of one column combine by their
		/// logical operator, columns with AND.
		/// </summary>
		private static bool passes(Trace t, Session s, string text)
		{
			foreach (var col in t.Filters.GroupBy(f => Convert.ToInt32(f[0])))
			{
				bool? ok = null;
				foreach (object[] f in col)
				{
					object actual = col.Key == 1 ? text : col.Key == 3 ? s.Db.Id : col.Key == 8 ? s.Host : col.Key == 10 ? s.App
						: col.Key == 11 ? s.Login : col.Key == 12 ? s.Spid : col.Key == 35 ? (object)s.Db.Name : null;
					if (actual == null)
						continue;
					int op = Convert.ToInt32(f[2]);
					bool hit;
					if (op >= 6)
						hit = System.Text.RegularExpressions.Regex.IsMatch(actual.ToString(), "^" + System.Text.RegularExpressions.Regex.Escape(f[3].ToString()).Replace("%", ".*").Replace("_", ".") + "$",
							System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline) == (op == 6);
					else
					{
						int c = Sql.Compare(actual, f[3]);
						hit = op == 0 ? c == 0 : op == 1 ? c != 0 : op == 2 ? c > 0 : op == 3 ? c < 0 : op == 4 ? c >= 0 : c <= 0;
					}
					ok = ok == null ? hit : Convert.ToInt32(f[1]) == 1 ? ok.Value || hit : ok.Value && hit;
				}
				if (ok == false)
					return false;
			}
			return true;
		}

		private static byte[] traceColumn(Session s, int col, string text, DateTime start, DateTime? end)
		{
			switch (col)
			{
				case 1: return text == null ? null : Encoding.Unicode.GetBytes(text);
				case 3: return BitConverter.GetBytes(s.Db.Id);
				case 8: return Encoding.Unicode.GetBytes(s.Host);
				case 10: return Encoding.Unicode.GetBytes(s.App);
				case 11: return Encoding.Unicode.GetBytes(s.Login);
				case 12: return BitConverter.GetBytes(s.Spid);
				case 13: return end == null ? null : BitConverter.GetBytes((int)(end.Value - start).TotalMilliseconds);
				case 14: return traceTime(start);
				case 15: return end == null ? null : traceTime(end.Value);
				case 35: return Encoding.Unicode.GetBytes(s.Db.Name);
			}
			return null;
		}

		private static byte[] traceTime(DateTime d)
		{
			byte[] r = new byte[8];
			BitConverter.GetBytes((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)).CopyTo(r, 0);
			BitConverter.GetBytes((d.Date - new DateTime(1900, 1, 1)).Days).CopyTo(r, 4);
			return r;
		}
	}
}
