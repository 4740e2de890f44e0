using System;
using System.Collections.Generic;
using System.IO;

namespace Quest.DatabaseReader.SqlServer.PL
{
	public enum DbFileType
	{
		Primary,
		Secondary,
		Log
	}

	/// <summary>
	/// Reads a detached database from its data files: the primary file and any secondary files.
	/// </summary>
	public class DetachDataReader : PagedDatabaseReader
	{
		/// <summary>
		/// A file of the database as the primary file lists it (sysfiles1), with the path it is
		/// read from (empty when not known).
		/// </summary>
		public class DbFileInfo
		{
			private int m_fileId;
			private DbFileType m_type;
			private string m_logicalName;
			private string m_originalName;
			private string m_fileName;

			public DbFileInfo(int fileID, DbFileType type, string logicalName, string originalName, string fileName)
			{
				m_fileId = fileID;
				m_type = type;
				m_logicalName = logicalName;
				m_originalName = originalName;
				m_fileName = fileName;
			}

			public int FileID { get { return m_fileId; } }
			public DbFileType Type { get { return m_type; } }
			public string LogicalName { get { return m_logicalName; } }
			public string OriginalName { get { return m_originalName; } }
			public string FileName { get { return m_fileName; } }
		}

		private const int LogDeviceStatus = 0x40;
		private const int SysFiles1 = 8;

		private Dictionary<int, Stream> m_files = new Dictionary<int, Stream>();
		private List<DbFileInfo> m_fileInfos = new List<DbFileInfo>();

		/// <summary>
		/// Tells the kind of a database file from its file header (page 0): the primary file is
		/// file 1, a log file belongs to no filegroup. Throws for other files.
		/// </summary>
		public static DbFileType TestFileType(string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				FileHeaderRow header = readFileHeader(stream, fileName);
				if (header.FileGroupID == 0)
					return DbFileType.Log;
				return header.FileID == 1 ? DbFileType.Primary : DbFileType.Secondary;
			}
		}

		private static FileHeaderRow readFileHeader(Stream stream, string fileName)
		{
			byte[] data = new byte[Page.Size];
			if (stream.Read(data, 0, data.Length) != data.Length)
				throw new InvalidDataException("Not a SQL Server database file: " + fileName);
			Page page = new Page(data);
			PageRow row = page.Header.Type == PageType.FILE_HEADER ? page.GetRow(0) : null;
			if (row == null)
				throw new InvalidDataException("Not a SQL Server database file: " + fileName);
			return new FileHeaderRow(row);
		}

		/// <summary>
		/// Opens the primary file and the given other files (secondary data files; log files are
		/// only matched to the file list) and lists the database files.
		/// </summary>
		public void Open(string path, string[] files)
		{
			Close();
			try
			{
				addFile(path);
				foreach (string file in files)
					addFile(file);
				if (!m_files.ContainsKey(1))
					throw new InvalidDataException("Not a primary database file: " + path);
				GetDatabaseInfo();
				readFileList(path, files);
			}
			catch
			{
				Close();
				throw;
			}
		}

		/// <summary>
		/// Keeps a data file open as the source of its pages; log files are not page sources.
		/// </summary>
		private void addFile(string fileName)
		{
			Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			try
			{
				FileHeaderRow header = readFileHeader(stream, fileName);
				if (header.FileGroupID == 0)
					stream.Close();
				else
					m_files[header.FileID] = stream;
			}
			catch
			{
				stream.Close();
				throw;
			}
		}

		/// <summary>
		/// Files from sysfiles1; a file not given is looked for under its original name beside
		/// the primary file.
		/// </summary>
		private void readFileList(string path, string[] files)
		{
			ITableDataReader reader = OpenReader(SysFiles1);
			try
			{
				while (reader.Read())
				{
					TableRow row = reader.CurrentRow;
					int fileId = Convert.ToInt32(row["fileid"]);
					string originalName = Convert.ToString(row["filename"]).Trim();
					DbFileType type = (Convert.ToInt32(row["status"]) & LogDeviceStatus) != 0 ? DbFileType.Log
						: fileId == 1 ? DbFileType.Primary : DbFileType.Secondary;
					string fileName = fileId == 1 ? path : findFile(path, files, fileId, originalName);
					m_fileInfos.Add(new DbFileInfo(fileId, type, Convert.ToString(row["name"]).Trim(), originalName, fileName));
				}
			}
			finally
			{
				reader.Close();
			}
		}

		private static string findFile(string path, string[] files, int fileId, string originalName)
		{
			foreach (string file in files)
			{
				using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					if (readFileHeader(stream, file).FileID == fileId)
						return file;
			}
			string candidate = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileName(originalName.Replace('\\', Path.DirectorySeparatorChar)));
			return File.Exists(candidate) ? candidate : string.Empty;
		}

		public List<DbFileInfo> Files
		{
			get { return m_fileInfos; }
		}

		public string DatabaseName
		{
			get { return GetDatabaseInfo().DatabaseName; }
		}

		public override bool IsOpen
		{
			get { return m_files.Count > 0; }
		}

		/// <summary>
		/// The page from its file; null for a file not opened or a page past the file end.
		/// </summary>
		public override Page GetPage(PAGE_ID pageId)
		{
			Stream stream;
			if (!m_files.TryGetValue(pageId.FileID, out stream) || pageId.PageNo < 0)
				return null;
			long position = (long)pageId.PageNo * Page.Size;
			if (position + Page.Size > stream.Length)
				return null;
			byte[] data = new byte[Page.Size];
			lock (stream)
			{
				stream.Position = position;
				if (stream.Read(data, 0, data.Length) != data.Length)
					return null;
			}
			return new Page(data);
		}

		public override void Close()
		{
			foreach (Stream stream in m_files.Values)
				stream.Close();
			m_files.Clear();
			m_fileInfos.Clear();
			base.Close();
		}
	}
}
