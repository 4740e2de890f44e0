using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Quest.LogReader.SqlServer.Tests
{
	/// <summary>
	/// The SQL Server stand-in (stubs/SqlServer) run for a test on a free loopback port over the
	/// database files of a folder: build/sqlserver beside the tests' build folder, or built from
	/// the repository when that is missing.
	/// </summary>
	public sealed class SqlServerStandIn : IDisposable
	{
		private Process m_process;

		public int Port { get; private set; }

		/// <summary>
		/// "127.0.0.1,port", as the program's server name.
		/// </summary>
		public string Server
		{
			get { return "127.0.0.1," + Port; }
		}

		public static SqlServerStandIn Start(string folder)
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + findExe() + "\" " + port + " \"" + folder + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			SqlServerStandIn server = new SqlServerStandIn();
			server.Port = port;
			server.m_process = Process.Start(start);
			// The first line tells that it listens; the rest (the statements it ran) is drained.
			ManualResetEvent listening = new ManualResetEvent(false);
			server.m_process.OutputDataReceived += delegate { listening.Set(); };
			server.m_process.BeginOutputReadLine();
			if (!listening.WaitOne(30000))
			{
				server.Stop();
				throw new InvalidOperationException("the SQL Server stand-in did not start");
			}
			return server;
		}

		public void Stop()
		{
			if (m_process != null && !m_process.HasExited)
				m_process.Kill();
			m_process = null;
		}

		public void Dispose()
		{
			Stop();
		}

		private static string findExe()
		{
			DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			string built = Path.Combine(bin.Parent.FullName, "sqlserver", "SqlServer.exe");
			if (File.Exists(built))
				return built;
			for (DirectoryInfo dir = bin; dir != null; dir = dir.Parent)
			{
				string project = Path.Combine(dir.FullName, "stubs", "SqlServer", "SqlServer.csproj");
				if (!File.Exists(project))
					continue;
				string output = Path.Combine(Path.GetTempPath(), "SqlServerStandIn_" + Guid.NewGuid().ToString("N"));
				Process build = Process.Start(new ProcessStartInfo("dotnet", "build \"" + project + "\" -nologo -v q -o \"" + output + "\"") { UseShellExecute = false });
				build.WaitForExit();
				return Path.Combine(output, "SqlServer.exe");
			}
			throw new FileNotFoundException("SqlServer.exe of the SQL Server stand-in not found");
		}
	}
}
