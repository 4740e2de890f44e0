namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Object ids of the system base tables of SQL Server 2005 and later (as in sys.sysschobjs).
	/// The sys_ names are those read for SQL Server 2008.
	/// </summary>
	public enum SystemTableID
	{
		sysrowsetcolumns = 4,
		sysrowsets = 5,
		sysallocunits = 7,
		syshobtcolumns = 13,
		syshobts = 15,
		sysowners = 27,
		sysschobjs = 34,
		syscolpars = 41,
		sysscalartypes = 50,
		sysidxstats = 54,
		sysiscols = 55,
		sysobjvalues = 60,
		sysclsobjs = 64,
		syssingleobjrefs = 74,

		sys_sysrscols = 3,
		sys_sysrowsets = sysrowsets,
		sys_sysallocunits = sysallocunits,
		sys_sysowners = sysowners,
		sys_sysschobjs = sysschobjs,
		sys_syscolpars = syscolpars,
		sys_sysscalartypes = sysscalartypes,
		sys_sysidxstats = sysidxstats,
		sys_sysiscols = sysiscols,
		sys_sysobjvalues = sysobjvalues,
		sys_sysclsobjs = sysclsobjs,
		sys_syssingleobjrefs = syssingleobjrefs
	}

	/// <summary>
	/// Object ids of the SQL Server 2000 system tables.
	/// </summary>
	public static class SystemTableSQL2000
	{
		public const int sysobjects = 1;
		public const int sysindexes = 2;
		public const int syscolumns = 3;
		public const int systypes = 4;
		public const int sysusers = 10;
		public const int sysreferences = 14;
	}
}
