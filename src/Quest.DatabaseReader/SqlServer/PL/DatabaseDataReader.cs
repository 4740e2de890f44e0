using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A database read from a live server through an open connection. With the agent installed a
	/// page is read raw from its data file by the file handle, as the log files are read online;
	/// otherwise, or when the agent does not give the page asked for, it comes from a DBCC PAGE
	/// dump. Pages are read once and kept while the reader is open.
	/// </summary>
	public class DatabaseDataReader : PagedDatabaseReader
	{
		private SqlConnection m_connection;
		private string m_dbname;
		private bool m_agent;
		private int m_serverMajor;
		private Dictionary<short, int> m_handles = new Dictionary<short, int>();
		private Dictionary<PAGE_ID, Page> m_pages = new Dictionary<PAGE_ID, Page>();

		/// <summary>
		/// Opens the database dbname of the connection's server and reads its boot page.
		/// </summary>
		public void Open(SqlConnection connection, string dbname)
		{
			Close();
			m_connection = connection;
			m_dbname = dbname;
			string version = connection.ServerVersion;
			m_serverMajor = int.Parse(version.Substring(0, version.IndexOf('.')), CultureInfo.InvariantCulture);
			using (SqlCommand cmd = command("SELECT OBJECT_ID('master..xp_qlr_logread')"))
				m_agent = !(cmd.ExecuteScalar() is DBNull);
			GetDatabaseInfo();
		}

		public override bool IsOpen
		{
			get { return m_connection != null && m_connection.State == ConnectionState.Open; }
		}

		public override Page GetPage(PAGE_ID pageId)
		{
			lock (m_pages)
			{
				Page page;
				if (!m_pages.TryGetValue(pageId, out page) && m_connection != null)
				{
					// The owner closes the connection when its load ends; a later page is read
					// on it opened again.
					bool closed = m_connection.State == ConnectionState.Closed;
					try
					{
						if (closed)
							m_connection.Open();
						if (m_agent)
							page = readRaw(pageId);
						if (page == null)
							page = readDump(pageId);
					}
					catch (SqlException)
					{
						// A page past the end of its file or of a file that does not exist.
						page = null;
					}
					finally
					{
						if (closed)
							m_connection.Close();
					}
					m_pages[pageId] = page;
				}
				return page;
			}
		}

		/// <summary>
		/// Forgets the pages read; the connection stays open for its owner.
		/// </summary>
		public override void Close()
		{
			lock (m_pages)
			{
				m_pages.Clear();
				m_handles.Clear();
				m_connection = null;
			}
			base.Close();
		}

		private SqlCommand command(string text)
		{
			SqlCommand cmd = m_connection.CreateCommand();
			cmd.CommandText = text;
			return cmd;
		}

		/// <summary>
		/// The page from the agent's read of the file at the page's offset (whole blocks, a row
		/// each); null unless the bytes are the page asked for.
		/// </summary>
		private Page readRaw(PAGE_ID pageId)
		{
			int handle = fileHandle(pageId.FileID);
			if (handle == 0)
				return null;
			byte[] data = new byte[Page.Size];
			int filled = 0;
			using (SqlCommand cmd = command("EXEC master..xp_qlr_logread @handle, @offset, 1"))
			{
				cmd.Parameters.AddWithValue("@handle", handle);
				cmd.Parameters.AddWithValue("@offset", (long)pageId.PageNo * Page.Size);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (filled < data.Length && reader.Read())
					{
						byte[] block = reader.GetValue(0) as byte[];
						if (block == null)
							break;
						int count = Math.Min(block.Length, data.Length - filled);
						Array.Copy(block, 0, data, filled, count);
						filled += count;
					}
				}
			}
			if (filled < data.Length)
				return null;
			Page page = new Page(data);
			return page.Header.PageID == pageId ? page : null;
		}

		/// <summary>
		/// The handle of a database file on the server: from the agent by the file's name up to
		/// version 8, later from fn_virtualfilestats; 0 when not known.
		/// </summary>
		private int fileHandle(short fileId)
		{
			int handle;
			if (m_handles.TryGetValue(fileId, out handle))
				return handle;
			SqlCommand cmd;
			if (m_serverMajor <= 8)
			{
				string fileName;
				using (cmd = command("SELECT filename FROM master..sysaltfiles WHERE dbid = DB_ID(@db) AND fileid = @file"))
				{
					cmd.Parameters.AddWithValue("@db", m_dbname);
					cmd.Parameters.AddWithValue("@file", (int)fileId);
					fileName = Convert.ToString(cmd.ExecuteScalar()).Trim();
				}
				cmd = command("EXEC master..xp_qlr_logfile @name");
				cmd.Parameters.AddWithValue("@name", Encoding.Unicode.GetBytes(fileName));
			}
			else
			{
				cmd = command("SELECT FileHandle FROM master.sys.fn_virtualfilestats(DB_ID(@db), @file)");
				cmd.Parameters.AddWithValue("@db", m_dbname);
				cmd.Parameters.AddWithValue("@file", (int)fileId);
			}
			using (cmd)
			using (SqlDataReader reader = cmd.ExecuteReader())
			{
				if (reader.Read())
				{
					// A big-endian binary or a number, as for the log files.
					object value = reader.GetValue(0);
					byte[] bytes = value as byte[];
					if (bytes != null)
						handle = (int)DataReader.ReadIntBE(bytes, 0, bytes.Length);
					else if (!(value is DBNull))
						handle = Convert.ToInt32(value);
				}
			}
			m_handles[fileId] = handle;
			return handle;
		}

		/// <summary>
		/// The page from the memory dump of DBCC PAGE (print option 2): rows "address:   hex
		/// groups †text" whose addresses place the bytes in the page. Up to version 8 each group
		/// of 4 bytes is written as a little-endian number, later in memory order.
		/// </summary>
		private Page readDump(PAGE_ID pageId)
		{
			byte[] data = new byte[Page.Size];
			int filled = 0;
			long start = -1;
			using (SqlCommand cmd = command("DBCC PAGE (@db, @file, @page, 2) WITH TABLERESULTS"))
			{
				cmd.Parameters.AddWithValue("@db", m_dbname);
				cmd.Parameters.AddWithValue("@file", (int)pageId.FileID);
				cmd.Parameters.AddWithValue("@page", pageId.PageNo);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						string line = Convert.ToString(reader.GetValue(3));
						int colon = line.IndexOf(':');
						long address;
						if (!Convert.ToString(reader.GetValue(0)).StartsWith("DATA:") || colon <= 0
							|| !long.TryParse(line.Substring(0, colon).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address))
							continue;
						if (start < 0)
							start = address;
						long offset = address - start;
						string hex = line.Substring(colon + 1);
						if (hex.IndexOf('\u2020') >= 0)
							hex = hex.Substring(0, hex.IndexOf('\u2020'));
						foreach (string group in hex.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
						{
							long value;
							if (group.Length > 8 || group.Length % 2 != 0
								|| !long.TryParse(group, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
								break;
							for (int i = 0; i < group.Length && offset >= 0 && offset < Page.Size; i += 2)
							{
								int digit = m_serverMajor <= 8 ? group.Length - 2 - i : i;
								data[offset++] = byte.Parse(group.Substring(digit, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
							}
						}
						filled = (int)Math.Max(filled, Math.Min(offset, Page.Size));
					}
				}
			}
			return filled == Page.Size ? new Page(data) : null;
		}
	}
}
