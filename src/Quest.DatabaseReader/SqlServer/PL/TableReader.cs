using System;
using System.Collections.Generic;
using System.Data;
using Quest.LogReader.SqlServer.PL;
using LogColumnInfo = Quest.LogReader.SqlServer.PL.ColumnInfo;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Builds the definition of a user table from the catalogs of a system state.
	/// </summary>
	public static class TableReader
	{
		/// <summary>
		/// The table with its columns (computed ones only with fullSchema), their locations in
		/// the record and the clustered key; null when the catalog has no such object.
		/// </summary>
		public static Table CreateTable(SystemTables systemState, int iD, bool fullSchema)
		{
			List<LogColumnInfo> columns = new List<LogColumnInfo>();
			string name = null;
			// Version 8 and earlier read sysobjects, syscolumns and sysindexes. Later versions
			// read the base tables sysschobjs and syscolpars.
			if (systemState.Version <= 8)
			{
				// The name stays null when no row matches. With several matches, the last one
				// wins.
				foreach (TableRow row in systemState.GetInternalTableSchema(SystemTableSQL2000.sysobjects).FindRows("id", iD))
					name = Convert.ToString(row["name"]);
				foreach (TableRow row in systemState.GetInternalTableSchema(SystemTableSQL2000.syscolumns).FindRows("id", iD))
					if (Convert.ToInt32(row["number"]) == 0)
						columns.Add(new ColumnInfo_2000(row));
				SetKeys2000(iD, systemState.GetInternalTableSchema(SystemTableSQL2000.sysindexes).Rows, columns);
			}
			else
			{
				foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.sysschobjs).FindRows("id", iD))
					name = Convert.ToString(row["name"]);
				foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.syscolpars).FindRows("id", iD))
					if (Convert.ToInt32(row["number"]) == 0)
						columns.Add(systemState.Version == 9 ? (LogColumnInfo)new ColumnInfo_2005(row) : new ColumnInfo_2008(row));
				setLocations(systemState, iD, columns);
				setKeys(systemState, iD, columns);
			}
			// Columns are collected even for a missing object; null is returned only after that.
			if (name == null)
				return null;
			// Computed columns are dropped only after locations and keys are set, so those steps
			// see every column.
			if (!fullSchema)
				columns.RemoveAll(delegate(LogColumnInfo c) { return c.IsComputed; });
			// The order comes from the column type's own comparison.
			columns.Sort();
			return new Table(iD, name, columns.ToArray());
		}

		/// <summary>
		/// Clustered key positions of version 8 columns from the keys of their sysindexes row.
		/// </summary>
		internal static void SetKeys2000(int objectId, IEnumerable<TableRow> indexes, List<LogColumnInfo> columns)
		{
			foreach (TableRow row in indexes)
			{
				byte[] keys = row["keys"] as byte[];
				// Only the clustered index row (indid 1) that has a keys blob is used.
				if (Convert.ToInt32(row["id"]) != objectId || Convert.ToInt32(row["indid"]) != 1 || keys == null)
					continue;
				// Each key entry is 32 bytes, and the loop stops at keycnt or at the end of the
				// blob. Example: with keycnt 3 and 80 bytes, only entries 0 and 1 are read, since
				// 96 > 80.
				for (int i = 0; i < Convert.ToInt32(row["keycnt"]) && (i + 1) * 32 <= keys.Length; i++)
				{
					KEYINFO key = (KEYINFO)DataReader.ReadStruct(keys, i * 32, typeof(KEYINFO));
					foreach (LogColumnInfo column in columns)
						if (column.Id == key.Colid)
							((ColumnInfo_2000)column).SetKeyInfo(i + 1, key);
				}
			}
		}

		/// <summary>
		/// Rowset ids of the heap or clustered index of a table (one per partition).
		/// </summary>
		internal static List<long> GetRowsets(SystemTables systemState, int objectId)
		{
			List<long> rowsets = new List<long>();
			foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.sysrowsets).FindRows("idmajor", objectId))
				if (Convert.ToInt32(row["idminor"]) <= 1)
					rowsets.Add(Convert.ToInt64(row["rowsetid"]));
			return rowsets;
		}

		/// <summary>
		/// Locations from sysrscols (version 10 and later) or from sysrowsetcolumns and
		/// syshobtcolumns (version 9), of the first rowset.
		/// </summary>
		private static void setLocations(SystemTables systemState, int objectId, List<LogColumnInfo> columns)
		{
			// Only rowsets[0] is read. With no rowset, the columns get no location data.
			List<long> rowsets = GetRowsets(systemState, objectId);
			if (rowsets.Count == 0)
				return;
			if (systemState.Version >= 10)
			{
				foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.sys_sysrscols).FindRows("rsid", rowsets[0]))
					foreach (LogColumnInfo column in columns)
						if (column.Id == Convert.ToInt32(row["rscolid"]))
							((ColumnInfo_2008)column).SetRscolInfo(row);
				return;
			}
			Table hobtColumns = systemState.GetInternalTableSchema((int)SystemTableID.syshobtcolumns);
			foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.sysrowsetcolumns).FindRows("rowsetid", rowsets[0]))
			{
				foreach (LogColumnInfo column in columns)
				{
					if (column.Id != Convert.ToInt32(row["rowsetcolid"]))
						continue;
					// hobt columns are matched under the same id as the rowset, by hobtcolumnid
					// against hobtcolid.
					foreach (TableRow hobtRow in hobtColumns.FindRows("hobtid", rowsets[0]))
						if (DataReader.ValuesEqual(hobtRow["hobtcolumnid"], row["hobtcolid"]))
							((ColumnInfo_2005)column).SetHobtInfo(hobtRow);
				}
			}
		}

		/// <summary>
		/// Clustered key positions from sysiscols: for an index (status bit 1) the key ordinal of
		/// its key columns (status bit 2), for statistics the column order.
		/// </summary>
		private static void setKeys(SystemTables systemState, int objectId, List<LogColumnInfo> columns)
		{
			// -1 means there is no indid 1 row; then no column gets key data.
			int indexStatus = -1;
			foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.sysidxstats).FindRows("id", objectId))
				if (Convert.ToInt32(row["indid"]) == 1)
					indexStatus = Convert.ToInt32(row["status"]);
			if (indexStatus == -1)
				return;
			foreach (TableRow row in systemState.GetInternalTableSchema((int)SystemTableID.sysiscols).FindRows("idmajor", objectId))
			{
				if (Convert.ToInt32(row["idminor"]) != 1)
					continue;
				// For statistics (status bit 1 clear) subid is the key number. For an index, a key
				// column (status bit 2) takes tinyprop1 and any other column takes 0.
				int keyNo = (indexStatus & 1) == 0 ? Convert.ToInt32(row["subid"])
					: (Convert.ToInt32(row["status"]) & 2) != 0 ? Convert.ToInt32(row["tinyprop1"]) : 0;
				foreach (LogColumnInfo column in columns)
					if (keyNo != 0 && column.Id == Convert.ToInt32(row["intprop"]))
						column.SetKeyInfo_2005(keyNo, row);
			}
		}
	}

	/// <summary>
	/// The rows of a user table read from the pages of a page source, as a data reader over its
	/// stored (not computed) columns. Large values are read through the row reader; dates and
	/// times of the newer types are given as DateTime, TimeSpan and DateTimeOffset. A page that
	/// cannot be read is put to the callback (QueryContinue), which may stop the reading.
	/// </summary>
	public class TableDataReaderEx : IDataReader
	{
		private Table m_table;
		private LogColumnInfo[] m_columns;
		private IRowReader m_blobReader;
		private ICallbackHandler m_callback;
		private TableRowReader m_rows;
		private object[] m_values;
		private int m_count;
		private bool m_closed;

		public TableDataReaderEx(SystemTables systemState, Table table, IPageReader pageReader, IRowReader blobReader, ICallbackHandler callback)
		{
			m_table = table;
			m_blobReader = blobReader;
			m_callback = callback;
			// Computed columns are left out, so every ordinal of this reader refers to a stored
			// value.
			List<LogColumnInfo> columns = new List<LogColumnInfo>();
			foreach (LogColumnInfo column in table.Columns)
				if (!column.IsComputed)
					columns.Add(column);
			m_columns = columns.ToArray();

			// pageMissing decides whether the walk goes on past an unreadable page.
			PageWalker walker = new PageWalker(pageReader, pageMissing);
			IEnumerable<Page> pages;
			if (systemState.Version <= 8)
				pages = walker.IndexPages(table.ObjectID, systemState.GetInternalTable(SystemTableSQL2000.sysindexes).Rows);
			else
				pages = walker.AllocUnitPages(TableReader.GetRowsets(systemState, table.ObjectID),
					systemState.GetInternalTable((int)SystemTableID.sysallocunits).Rows);
			m_rows = new TableRowReader(table, pages);
		}

		private bool pageMissing(PAGE_ID pageId)
		{
			// Without a callback, reading always goes on past an unreadable page.
			return m_callback == null || m_callback.QueryContinue("PAGE_NOT_FOUND", false, "Page " + pageId + " of table " + m_table.Name + " cannot be read.");
		}

		public bool Read()
		{
			// Cleared first, so no value of the previous row survives a Read that returns false.
			m_values = null;
			if (m_closed || (m_callback != null && m_callback.IsCanceled) || !m_rows.Read())
				return false;
			TableRow row = m_rows.CurrentRow;
			m_values = new object[m_columns.Length];
			for (int i = 0; i < m_columns.Length; i++)
			{
				object value = row[m_columns[i]];
				BlobPointer blob = value as BlobPointer;
				if (blob != null)
					value = (m_blobReader == null ? null : blob.ReadByType(m_blobReader)) ?? (object)DBNull.Value;
				m_values[i] = DataReader.SqlValueToValue(value);
			}
			m_count++;
			return true;
		}

		/// <summary>
		/// Rows read so far.
		/// </summary>
		public int RecordsAffected
		{
			get { return m_count; }
		}

		public int FieldCount
		{
			get { return m_columns.Length; }
		}

		public object GetValue(int i)
		{
			return m_values[i];
		}

		public int GetValues(object[] values)
		{
			// Copies no more than either array holds.
			int count = Math.Min(values.Length, m_values.Length);
			Array.Copy(m_values, values, count);
			return count;
		}

		public bool IsDBNull(int i)
		{
			return m_values[i] is DBNull;
		}

		public string GetName(int i)
		{
			return m_columns[i].Name;
		}

		public int GetOrdinal(string name)
		{
			for (int i = 0; i < m_columns.Length; i++)
				if (String.Compare(m_columns[i].Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			throw new IndexOutOfRangeException(name);
		}

		public Type GetFieldType(int i)
		{
			Type type = m_columns[i].DataType;
			// Reported types match the DateTime, TimeSpan and DateTimeOffset values that GetValue
			// returns.
			if (type == typeof(DBDate) || type == typeof(DateTime2))
				return typeof(DateTime);
			if (type == typeof(DBTime))
				return typeof(TimeSpan);
			return type == typeof(DBDateTimeOffset) ? typeof(DateTimeOffset) : type;
		}

		public string GetDataTypeName(int i)
		{
			return m_columns[i].TypeName;
		}

		public object this[int i] { get { return GetValue(i); } }
		public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public bool GetBoolean(int i) { return Convert.ToBoolean(m_values[i]); }
		public byte GetByte(int i) { return Convert.ToByte(m_values[i]); }
		public char GetChar(int i) { return Convert.ToChar(m_values[i]); }
		public DateTime GetDateTime(int i) { return Convert.ToDateTime(m_values[i]); }
		public decimal GetDecimal(int i) { return Convert.ToDecimal(m_values[i]); }
		public double GetDouble(int i) { return Convert.ToDouble(m_values[i]); }
		public float GetFloat(int i) { return Convert.ToSingle(m_values[i]); }
		public Guid GetGuid(int i) { return (Guid)m_values[i]; }
		public short GetInt16(int i) { return Convert.ToInt16(m_values[i]); }
		public int GetInt32(int i) { return Convert.ToInt32(m_values[i]); }
		public long GetInt64(int i) { return Convert.ToInt64(m_values[i]); }
		public string GetString(int i) { return Convert.ToString(m_values[i]); }

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			byte[] data = (byte[])m_values[i];
			// A null buffer asks only for the total length.
			if (buffer == null)
				return data.Length;
			// Example: 10 bytes, fieldOffset 8, length 5 → 2 bytes copied.
			int count = (int)Math.Max(0, Math.Min(length, data.Length - fieldOffset));
			Array.Copy(data, fieldOffset, buffer, bufferoffset, count);
			return count;
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			string text = GetString(i);
			if (buffer == null)
				return text.Length;
			int count = (int)Math.Max(0, Math.Min(length, text.Length - fieldoffset));
			text.CopyTo((int)fieldoffset, buffer, bufferoffset, count);
			return count;
		}

		public IDataReader GetData(int i)
		{
			throw new NotSupportedException();
		}

		public DataTable GetSchemaTable()
		{
			throw new NotSupportedException();
		}

		public int Depth
		{
			get { return 0; }
		}

		public bool IsClosed
		{
			get { return m_closed; }
		}

		public bool NextResult()
		{
			return false;
		}

		public void Close()
		{
			if (!m_closed)
				m_rows.Close();
			m_closed = true;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
