using System;
using System.IO;
using System.IO.Compression;

namespace Quest.LogReader.SqlServer.Tests
{
	/// <summary>
	/// The real SQL Server files of shared/data (a sibling of the repository, or SHARED_DATA),
	/// unzipped once per test run to a temporary folder.
	/// </summary>
	public static class SampleData
	{
		private static readonly object s_lock = new object();
		private static string s_folder;

		/// <summary>
		/// Full path of the unzipped copy of shared/data/name.gz.
		/// </summary>
		public static string GetFile(string name)
		{
			lock (s_lock)
			{
				if (s_folder == null)
				{
					s_folder = Path.Combine(Path.GetTempPath(), "LogReaderTests_" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(s_folder);
					AppDomain.CurrentDomain.DomainUnload += delegate { try { Directory.Delete(s_folder, true); } catch (IOException) { } };
				}
				string path = Path.Combine(s_folder, name);
				if (!File.Exists(path))
				{
					using (Stream source = new GZipStream(File.OpenRead(Path.Combine(findDataFolder(), name + ".gz")), CompressionMode.Decompress))
					using (Stream target = File.Create(path))
						source.CopyTo(target);
				}
				return path;
			}
		}

		private static string findDataFolder()
		{
			string folder = Environment.GetEnvironmentVariable("SHARED_DATA");
			if (!String.IsNullOrEmpty(folder))
				return folder;
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "shared", "data");
				if (Directory.Exists(candidate))
					return candidate;
			}
			throw new DirectoryNotFoundException("shared/data not found; set SHARED_DATA");
		}
	}
}
