using System;
using System.Collections.Generic;
using Quest.LogReader.SqlServer.PL;
using LogColumnInfo = Quest.LogReader.SqlServer.PL.ColumnInfo;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A database read through its pages. A derived reader only supplies pages (from files, a
	/// backup, a server) with GetPage; this base reads the boot page, finds the pages of the system
	/// base tables through sysallocunits/sysrowsets (version 9 and later) or sysindexes (version 8)
	/// and serves rows by page and slot.
	/// </summary>
	public abstract class PagedDatabaseReader : IDatabaseReader, IRowReader
	{
		private DatabaseInfo m_dbInfo;
		private Dictionary<int, List<TableRow>> m_bootstrapRows = new Dictionary<int, List<TableRow>>();

		public abstract Page GetPage(PAGE_ID pageId);

		public abstract bool IsOpen { get; }

		public virtual void Close()
		{
			m_dbInfo = null;
			m_bootstrapRows.Clear();
		}

		/// <summary>
		/// The boot page information; throws when the boot page cannot be read.
		/// </summary>
		public DatabaseInfo GetDatabaseInfo()
		{
			if (m_dbInfo == null)
			{
				Page page = GetPage(DatabaseInfo.BootPage);
				PageRow row = page == null ? null : page.GetRow(0);
				if (row == null || page.Header.Type != PageType.BOOT_PAGE)
					throw new InvalidOperationException("The boot page of the database cannot be read.");
				m_dbInfo = new DatabaseInfo((DBINFO)DataReader.ReadStruct(row.Data, row.Offset, typeof(DBINFO)));
			}
			return m_dbInfo;
		}

		public int ServerVersion
		{
			get { return GetDatabaseInfo().ServerVersion; }
		}

		public PageRow GetRow(RECORD_ID recordId)
		{
			Page page = GetPage(recordId.PageID);
			return page == null ? null : page.GetRow(recordId.SlotID);
		}

		public ITableDataReader OpenReader(int objectId)
		{
			int version = ServerVersion;
			Table table = BaseTables.Create(version, objectId) ?? describe2000(objectId);
			if (table == null)
				throw new ArgumentException("Unknown system table " + objectId);
			return new TableRowReader(table, dataPages(objectId));
		}

		/// <summary>
		/// The data pages of a system table: version 8 through sysindexes, later through
		/// sysrowsets and sysallocunits, whose own pages are found from the boot page.
		/// </summary>
		private IEnumerable<Page> dataPages(int objectId)
		{
			if (ServerVersion <= 8)
			{
				if (objectId == SystemTableSQL2000.sysindexes)
					return walker.Chain(GetDatabaseInfo().FirstSysIndexes);
				return walker.IndexPages(objectId, bootstrapRows(SystemTableSQL2000.sysindexes));
			}
			if (objectId == (int)SystemTableID.sysallocunits)
				return walker.Chain(GetDatabaseInfo().FirstSysIndexes);
			List<long> rowsets = new List<long>();
			if (objectId == (int)SystemTableID.sysrowsets)
				rowsets.Add((long)objectId << 16);
			else
			{
				foreach (TableRow rowset in bootstrapRows((int)SystemTableID.sysrowsets))
					if (Convert.ToInt32(rowset["idmajor"]) == objectId && Convert.ToInt32(rowset["idminor"]) <= 1)
						rowsets.Add(Convert.ToInt64(rowset["rowsetid"]));
			}
			return walker.AllocUnitPages(rowsets, bootstrapRows((int)SystemTableID.sysallocunits));
		}

		/// <summary>
		/// Rows of the tables needed to find the others, read once.
		/// </summary>
		private List<TableRow> bootstrapRows(int objectId)
		{
			List<TableRow> rows;
			if (!m_bootstrapRows.TryGetValue(objectId, out rows))
			{
				rows = new List<TableRow>();
				ITableDataReader reader = OpenReader(objectId);
				while (reader.Read())
					rows.Add(reader.CurrentRow);
				reader.Close();
				m_bootstrapRows[objectId] = rows;
			}
			return rows;
		}

		/// <summary>
		/// A version 8 table described by its syscolumns rows, with its clustered key from sysindexes.
		/// </summary>
		private Table describe2000(int objectId)
		{
			if (ServerVersion > 8)
				return null;
			List<LogColumnInfo> columns = new List<LogColumnInfo>();
			foreach (TableRow row in bootstrapRows(SystemTableSQL2000.syscolumns))
				if (Convert.ToInt32(row["id"]) == objectId && Convert.ToInt32(row["number"]) == 0)
					columns.Add(new ColumnInfo_2000(row));
			if (columns.Count == 0)
				return null;
			columns.Sort();
			TableReader.SetKeys2000(objectId, bootstrapRows(SystemTableSQL2000.sysindexes), columns);
			string name = string.Empty;
			foreach (TableRow row in bootstrapRows(SystemTableSQL2000.sysindexes))
				if (Convert.ToInt32(row["id"]) == objectId && Convert.ToInt32(row["indid"]) <= 1)
					name = Convert.ToString(row["name"]);
			return new Table(objectId, name, columns.ToArray());
		}

		private PageWalker walker
		{
			get { return new PageWalker(this, null); }
		}
	}

	/// <summary>
	/// Finds the data pages of tables in a page source: index leaf chains, and IAM chains whose
	/// pages are checked against their owner and the PFS allocation bits. A missing page is
	/// reported to the handler, which says whether to go on.
	/// </summary>
	internal class PageWalker
	{
		private const int PfsInterval = 8088;
		private const byte PfsAllocated = 0x40;

		private IPageReader m_reader;
		private Predicate<PAGE_ID> m_missing;

		public PageWalker(IPageReader reader, Predicate<PAGE_ID> missing)
		{
			m_reader = reader;
			m_missing = missing;
		}

		/// <summary>
		/// Data pages of the in-row allocation units (type 1) of rowsets, given sysallocunits rows.
		/// </summary>
		public IEnumerable<Page> AllocUnitPages(List<long> rowsets, IEnumerable<TableRow> allocUnits)
		{
			List<IEnumerable<Page>> lists = new List<IEnumerable<Page>>();
			foreach (TableRow unit in allocUnits)
			{
				if (rowsets.Contains(Convert.ToInt64(unit["ownerid"])) && Convert.ToInt32(unit["type"]) == 1)
				{
					long auid = Convert.ToInt64(unit["auid"]);
					lists.Add(IamPages(ToPageId(unit["pgfirstiam"]), delegate(PAGE_HEADER h) { return h.AllocUnitID == auid; }));
				}
			}
			return concat(lists);
		}

		/// <summary>
		/// Data pages of the heap or clustered index of a version 8 table, given sysindexes rows.
		/// </summary>
		public IEnumerable<Page> IndexPages(int objectId, IEnumerable<TableRow> indexes)
		{
			List<IEnumerable<Page>> lists = new List<IEnumerable<Page>>();
			foreach (TableRow index in indexes)
				if (Convert.ToInt32(index["id"]) == objectId && Convert.ToInt32(index["indid"]) <= 1)
					lists.Add(IamPages(ToPageId(index["FirstIAM"]), delegate(PAGE_HEADER h) { return h.ObjectID == objectId; }));
			return concat(lists);
		}

		public static PAGE_ID ToPageId(object value)
		{
			byte[] data = value as byte[];
			return data == null || data.Length < 6 ? new PAGE_ID() : (PAGE_ID)DataReader.ReadStruct(data, 0, typeof(PAGE_ID));
		}

		private Page getPage(PAGE_ID id, out bool stop)
		{
			Page page = m_reader.GetPage(id);
			stop = page == null && m_missing != null && !m_missing(id);
			return page;
		}

		/// <summary>
		/// Pages linked by their next page pointers, as the leaf level of an index.
		/// </summary>
		public IEnumerable<Page> Chain(PAGE_ID first)
		{
			HashSet<PAGE_ID> seen = new HashSet<PAGE_ID>();
			bool stop;
			for (PAGE_ID id = first; !id.IsEmpty && seen.Add(id); )
			{
				Page page = getPage(id, out stop);
				if (page == null)
					yield break;
				yield return page;
				id = page.Header.NextPageID;
			}
		}

		/// <summary>
		/// Allocated data pages of an IAM chain that belong to the owner: the single pages of
		/// each IAM page, then the pages of its extents.
		/// </summary>
		public IEnumerable<Page> IamPages(PAGE_ID firstIam, Predicate<PAGE_HEADER> owner)
		{
			HashSet<PAGE_ID> seen = new HashSet<PAGE_ID>();
			bool stop;
			for (PAGE_ID iamId = firstIam; !iamId.IsEmpty && seen.Add(iamId); )
			{
				Page iam = getPage(iamId, out stop);
				if (iam == null || iam.Header.Type != PageType.IAM_PAGE)
					yield break;
				ExtentPageHeaderRow header = new ExtentPageHeaderRow(iam.GetRow(0));
				List<PAGE_ID> pages = new List<PAGE_ID>();
				for (int i = 0; i < ExtentPageHeaderRow.SinglePageCount; i++)
					if (!header.GetSinglePage(i).IsEmpty)
						pages.Add(header.GetSinglePage(i));
				PageRow bitmap = iam.GetRow(1);
				PAGE_ID start = header.StartPage;
				for (int i = 4; bitmap != null && i < bitmap.Length; i++)
				{
					byte bits = bitmap.Data[bitmap.Offset + i];
					for (int bit = 0; bits != 0 && bit < 8; bit++)
						if ((bits & (1 << bit)) != 0)
							for (int p = 0; p < 8; p++)
								pages.Add(new PAGE_ID(start.PageNo + ((i - 4) * 8 + bit) * 8 + p, start.FileID));
				}
				foreach (PAGE_ID id in pages)
				{
					Page page = getPage(id, out stop);
					if (stop)
						yield break;
					if (page != null && page.Header.Type == PageType.DATA && owner(page.Header) && isAllocated(id))
						yield return page;
				}
				iamId = iam.Header.NextPageID;
			}
		}

		/// <summary>
		/// The allocation bit of the page in its PFS page (page 1 and every 8088th page).
		/// </summary>
		private bool isAllocated(PAGE_ID id)
		{
			int pfsPage = id.PageNo / PfsInterval * PfsInterval;
			Page pfs = m_reader.GetPage(new PAGE_ID(pfsPage == 0 ? 1 : pfsPage, id.FileID));
			PageRow row = pfs == null || pfs.Header.Type != PageType.PFS_PAGE ? null : pfs.GetRow(0);
			return row == null || (row.Data[row.Offset + 4 + id.PageNo % PfsInterval] & PfsAllocated) != 0;
		}

		private static IEnumerable<Page> concat(List<IEnumerable<Page>> lists)
		{
			foreach (IEnumerable<Page> list in lists)
				foreach (Page page in list)
					yield return page;
		}
	}

	/// <summary>
	/// Reads the data records of a table from its pages; ghosts, stubs and index rows are
	/// skipped, forwarded rows are read where they are.
	/// </summary>
	internal class TableRowReader : ITableDataReader
	{
		private Table m_table;
		private IEnumerator<Page> m_pages;
		private Page m_page;
		private int m_slot;
		private TableRow m_row;

		public TableRowReader(Table table, IEnumerable<Page> pages)
		{
			m_table = table;
			m_pages = pages.GetEnumerator();
		}

		public Table Table
		{
			get { return m_table; }
		}

		public TableRow CurrentRow
		{
			get { return m_row; }
		}

		/// <summary>
		/// The page the current row is on.
		/// </summary>
		public Page CurrentPage
		{
			get { return m_page; }
		}

		public bool Read()
		{
			while (true)
			{
				if (m_page == null || m_slot >= m_page.Header.SlotCount)
				{
					if (!m_pages.MoveNext())
					{
						m_row = null;
						return false;
					}
					m_page = m_pages.Current;
					m_slot = 0;
					continue;
				}
				PageRow row = m_page.GetRow(m_slot++);
				if (row != null && (row.RowType == RecordType.PRIMARY_RECORD || row.RowType == RecordType.FORWARDED_RECORD))
				{
					m_row = new TableRow(row, m_table.Columns);
					return true;
				}
			}
		}

		public void Close()
		{
			m_pages.Dispose();
		}
	}
}
