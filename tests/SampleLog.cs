using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.Tests
{
	/// <summary>
	/// The sample database's log read offline once per test run, the way the read-log wizard reads it:
	/// the primary file lists its files, and each log file is handed on with the name the user picked.
	/// </summary>
	public static class SampleLog
	{
		private static readonly object s_lock = new object();
		private static LogReaderSQL s_reader;

		public static LogReaderSQL Reader
		{
			get
			{
				lock (s_lock)
				{
					if (s_reader == null)
						s_reader = Load();
					return s_reader;
				}
			}
		}

		/// <summary>
		/// A new reader of its own, for a test that changes what it holds.
		/// </summary>
		public static LogReaderSQL Load()
		{
			OfflineParameters parameters = new OfflineParameters();
			parameters.PrimaryDataFile = SampleData.GetFile("sample2008.mdf");
			DetachDataReader files = new DetachDataReader();
			files.Open(parameters.PrimaryDataFile, new string[0]);
			foreach (DetachDataReader.DbFileInfo info in files.Files)
			{
				if (info.Type == DbFileType.Log)
					parameters.LogFiles.Add(new DetachDataReader.DbFileInfo(info.FileID, info.Type, info.LogicalName, info.OriginalName, SampleData.GetFile("sample2008_log.ldf")));
			}
			files.Close();
			LogReaderSQL reader = new LogReaderSQL();
			reader.LoadOffline(parameters, null);
			return reader;
		}
	}
}
