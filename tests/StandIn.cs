using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.Tests
{
	/// <summary>
	/// The SQL Server stand-in (stubs/SqlServer) run on a free loopback port over a copy of the sample database's files;
	/// it serves the database "sample2008", and the undo/redo statements it runs go to its journal.
	/// </summary>
	public sealed class StandIn : IDisposable
	{
		public const string Database = "sample2008";
		private readonly Process m_process;
		private readonly string m_folder;
		public readonly string Server;

		/// <summary>
		/// The stand-in over a copy of the sample database's files, or over the given folder.
		/// </summary>
		public StandIn(string folder = null)
		{
			m_folder = folder ?? CopyOfSample("served");
			File.Delete(Path.Combine(m_folder, "journal.sql"));
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Server = "127.0.0.1," + port;
			ProcessStartInfo start = new ProcessStartInfo("mono", String.Format("\"{0}\" {1} \"{2}\"",
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe"), port, m_folder));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			ManualResetEvent ready = new ManualResetEvent(false);
			m_process = Process.Start(start);
			m_process.OutputDataReceived += delegate { ready.Set(); };
			m_process.BeginOutputReadLine();
			if (!ready.WaitOne(30000))
				throw new TimeoutException("the SQL Server stand-in did not start");
		}

		/// <summary>
		/// A folder of that name beside the sample files, holding a fresh copy of the sample database's
		/// files only (the sample folder holds other databases too).
		/// </summary>
		public static string CopyOfSample(string name)
		{
			string folder = Path.Combine(Path.GetDirectoryName(SampleData.GetFile("sample2008.mdf")), name);
			Directory.CreateDirectory(folder);
			foreach (string file in new[] { "sample2008.mdf", "sample2008_log.ldf" })
				File.Copy(SampleData.GetFile(file), Path.Combine(folder, file), true);
			return folder;
		}

		public string Journal
		{
			get
			{
				string path = Path.Combine(m_folder, "journal.sql");
				return File.Exists(path) ? File.ReadAllText(path) : String.Empty;
			}
		}

		/// <summary>
		/// SQL login sa to the stand-in, in the given database.
		/// </summary>
		public ConnectParams Connect(string database)
		{
			ConnectParams cp = new ConnectParams();
			cp.Server = Server;
			cp.NTAuth = false;
			cp.Login = "sa";
			cp.Password = "x";
			cp.Database = database;
			return cp;
		}

		public DataTable Select(string sql)
		{
			using (SqlConnection cn = new SqlConnection(Connect(Database).GetConnectionString()))
			{
				cn.Open();
				cn.ChangeDatabase(Database);
				DataTable rows = new DataTable();
				new SqlDataAdapter(sql, cn).Fill(rows);
				return rows;
			}
		}

		public void Dispose()
		{
			m_process.Kill();
			m_process.WaitForExit();
		}
	}
}
