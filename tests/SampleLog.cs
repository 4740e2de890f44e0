using System;
using System.Collections.Generic;
using System.IO;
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

		/// <summary>
		/// The headers of the log file's virtual log files, in the order they stand in the file.
		/// </summary>
		public static List<LOG_FILE_HEADER> VirtualLogFiles(byte[] file)
		{
			List<LOG_FILE_HEADER> files = new List<LOG_FILE_HEADER>();
			for (long next = 8192; next < file.Length; next += files[files.Count - 1].FileSize)
				files.Add((LOG_FILE_HEADER)DataReader.ReadStruct(file, (int)next, typeof(LOG_FILE_HEADER)));
			return files;
		}

		/// <summary>
		/// Adds to the log file copies of its last virtual log file, each with the next sequence
		/// number, as if the log had gone on the same way; gives the sequence number of the copied one.
		/// </summary>
		public static uint AddVirtualLogFiles(string path, int copies)
		{
			byte[] file = File.ReadAllBytes(path);
			List<LOG_FILE_HEADER> files = VirtualLogFiles(file);
			LOG_FILE_HEADER last = files[files.Count - 1];
			uint sequence = 0;
			foreach (LOG_FILE_HEADER header in files)
				sequence = Math.Max(sequence, header.FileSeqNo);
			using (FileStream log = new FileStream(path, FileMode.Append))
			{
				for (int i = 0; i < copies; i++)
				{
					byte[] copy = DataReader.ExtractBytes(file, (int)last.StartOffset, (int)last.FileSize);
					sequence++;
					BitConverter.GetBytes(sequence).CopyTo(copy, 4);
					BitConverter.GetBytes(log.Length).CopyTo(copy, 24);
					// A block's first sector holds flag 0x10, its size at 6 and its LSN's file at 12.
					for (int block = 8192; block < copy.Length; )
					{
						int size = BitConverter.ToUInt16(copy, block + 6);
						if ((copy[block] & 0x10) == 0 || size == 0 || BitConverter.ToUInt32(copy, block + 12) != last.FileSeqNo)
						{
							block += 512;
							continue;
						}
						BitConverter.GetBytes(sequence).CopyTo(copy, block + 12);
						block += size;
					}
					log.Write(copy, 0, copy.Length);
				}
			}
			return last.FileSeqNo;
		}
	}
}
