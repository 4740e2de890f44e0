/*
 * Builds the physical column layout of a system base table from a compact text spec chosen by
 * server version and object id. Create splits each "name type #n" entry and sizes it through
 * parseType. It then gives fixed-length columns running byte offsets, variable-length columns
 * negative ordinal positions, and clustered key columns their offset within the key row, and wraps
 * the columns in a Table. Object ids with no spec for that version yield null.
 */
using System;
using System.Collections.Generic;
using Quest.LogReader.SqlServer.PL;
using LogColumnInfo = Quest.LogReader.SqlServer.PL.ColumnInfo;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Record layouts of the system base tables, which describe themselves only once read: the
	/// columns in physical order as "name type", with "#n" after a clustered key column (key
	/// position n). Fixed-length columns take their offsets in order, variable-length ones their
	/// positions; the null bitmap follows column order. (Checked for version 10 against the
	/// sysrscols rows that describe these tables.)
	/// </summary>
	internal static class BaseTables
	{
		/// <summary>
		/// These column lists are shared between dictionaries, and the version 10 dictionary
		/// appends further columns to some of them, so an edit here changes every version that uses
		/// the list.
		/// </summary>
		private const string sysallocunits = "sysallocunits:auid bigint #1,type tinyint,ownerid bigint,status int,fgid smallint,pgfirst binary(6),pgroot binary(6),pgfirstiam binary(6),pcused bigint,pcdata bigint,pcreserved bigint";
		private const string sysrowsets = "sysrowsets:rowsetid bigint #1,ownertype tinyint,idmajor int,idminor int,numpart int,status int,fgidfs smallint,rcrows bigint";
		private const string sysfiles1 = "sysfiles1:status int,fileid smallint,name nchar(128),filename nchar(260)";
		private const string sysowners = "sysowners:id int #1,name sysname,type char(1),sid varbinary,password varbinary,dfltsch sysname,status int,created datetime,modified datetime";
		private const string sysschobjs = "sysschobjs:id int #1,name sysname,nsid int,nsclass tinyint,status int,type char(2),pid int,pclass tinyint,intprop int,created datetime,modified datetime";
		private const string syscolpars = "syscolpars:id int #1,number smallint #2,colid int #3,name sysname,xtype tinyint,utype int,length smallint,prec tinyint,scale tinyint,collationid int,status int,maxinrow smallint,xmlns int,dflt int,chk int,idtval varbinary";
		private const string sysscalartypes = "sysscalartypes:id int #1,schid int,name sysname,xtype tinyint,length smallint,prec tinyint,scale tinyint,collationid int,status int,created datetime,modified datetime,dflt int,chk int";
		private const string sysidxstats = "sysidxstats:id int #1,indid int #2,name sysname,status int,intprop int,fillfact tinyint,type tinyint,tinyprop tinyint,dataspace int,lobds int,rowset bigint";
		private const string sysiscols = "sysiscols:idmajor int #1,idminor int #2,subid int #3,status int,intprop int,tinyprop1 tinyint,tinyprop2 tinyint";
		private const string sysobjvalues = "sysobjvalues:valclass tinyint #1,objid int #2,subobjid int #3,valnum int #4,value sql_variant,imageval varbinary";
		private const string sysclsobjs = "sysclsobjs:class tinyint #1,id int #2,name sysname,status int,type char(2),intprop int,created datetime,modified datetime";
		/// <summary>
		/// Key positions need not follow column order: depid is key 1 though it comes second, so
		/// class gets key offset 1 + 4 = 5 and depsubid gets 1 + 4 + 1 = 6.
		/// </summary>
		private const string syssingleobjrefs = "syssingleobjrefs:class tinyint #2,depid int #1,depsubid int #3,indepid int,indepsubid int,status int";

		/// <summary>
		/// Keyed by object id, matching SystemTableID, with 8 added for sysfiles1 as in the other
		/// two dictionaries.
		/// </summary>
		private static readonly Dictionary<int, string> s_tables2005 = new Dictionary<int, string>()
		{
			{ 4, "sysrowsetcolumns:rowsetid bigint #1,rowsetcolid int #2,hobtcolid int,status int,rcmodified bigint,maxinrowlen smallint" },
			{ 5, sysrowsets },
			{ 7, sysallocunits },
			{ 8, sysfiles1 },
			// The leaf and index-level halves of the offset, the bit positions and the null bits
			// stand side by side, so each pair reads as the one value sysrscols holds.
			{ 13, "syshobtcolumns:hobtid bigint #1,hobtcolumnid int #2,status int,ordkey smallint,xtype tinyint,length smallint,prec tinyint,scale tinyint,collationid int,offset int,bitpos smallint,nullbit int" },
			{ 15, "syshobts:hobtid bigint #1,status int,fillfact tinyint,maxnullbit smallint,maxleaf int,maxint smallint,minleaf smallint,minint smallint,rsguid varbinary,lockres varbinary" },
			{ 27, sysowners }, { 34, sysschobjs }, { 41, syscolpars }, { 50, sysscalartypes }, { 54, sysidxstats },
			{ 55, sysiscols }, { 60, sysobjvalues }, { 64, sysclsobjs }, { 74, syssingleobjrefs }
		};

		/// <summary>
		/// Here sysrscols at 3 takes the place of the separate rowset column and hobt tables, and
		/// sysrowsets carries the hobt columns after its own.
		/// </summary>
		private static readonly Dictionary<int, string> s_tables2008 = new Dictionary<int, string>()
		{
			{ 3, "sysrscols:rsid bigint #1,rscolid int,hbcolid int #2,rcmodified bigint,ti int,cid int,ordkey smallint,maxinrowlen smallint,status int,offset int,nullbit int,bitpos smallint,colguid varbinary,dbfragid int" },
			{ 5, sysrowsets + ",cmprlevel tinyint,fillfact tinyint,maxnullbit smallint,maxleaf int,maxint smallint,minleaf smallint,minint smallint,rsguid varbinary,lockres varbinary,dbfragid int" },
			{ 7, sysallocunits + ",dbfragid int" },
			{ 8, sysfiles1 },
			{ 27, sysowners }, { 34, sysschobjs }, { 41, syscolpars }, { 50, sysscalartypes }, { 54, sysidxstats },
			{ 55, sysiscols }, { 60, sysobjvalues }, { 64, sysclsobjs }, { 74, syssingleobjrefs }
		};

		/// <summary>
		/// Version 8 tables read before syscolumns can describe the others.
		/// </summary>
		private static readonly Dictionary<int, string> s_tables2000 = new Dictionary<int, string>()
		{
			{ 2, "sysindexes:id int #1,status int,first binary(6),indid smallint #2,root binary(6),minlen smallint,keycnt smallint,groupid smallint,dpages int,reserved int,used int,rowcnt bigint,rowmodctr int,reserved3 int,reserved4 int,xmaxlen smallint,maxirow smallint,OrigFillFactor tinyint,StatVersion tinyint,reserved2 int,FirstIAM binary(6),impid smallint,lockflags smallint,pgmodctr int,keys varbinary,name sysname,statblob image" },
			{ 3, "syscolumns:name sysname,id int #1,xtype tinyint,typestat tinyint,xusertype smallint,length smallint,xprec tinyint,xscale tinyint,colid smallint #3,xoffset smallint,bitpos tinyint,reserved tinyint,colstat smallint,cdefault int,domain int,number smallint #2,colorder smallint,autoval varbinary,offset smallint,collationid int,language int,status tinyint" },
			{ 8, sysfiles1 }
		};

		/// <summary>
		/// The base table with its own layout for the server version, or null when it has none
		/// (version 8 tables described by syscolumns).
		/// </summary>
		public static Table Create(int version, int objectId)
		{
			// Every version above 9 takes the version 10 layouts, and every version of 8 or below
			// takes the version 8 ones.
			Dictionary<int, string> tables = version <= 8 ? s_tables2000 : version == 9 ? s_tables2005 : s_tables2008;
			string spec;
			// For version 8 this returns null for every id except 2, 3 and 8.
			if (!tables.TryGetValue(objectId, out spec))
				return null;
			string[] parts = spec.Split(':');
			string[] columns = parts[1].Split(',');
			ColumnType[] types = new ColumnType[columns.Length];
			int[] lengths = new int[columns.Length];
			int[] keys = new int[columns.Length];
			SortedList<int, int> keyLengths = new SortedList<int, int>();
			for (int i = 0; i < columns.Length; i++)
			{
				string[] words = columns[i].Split(' ');
				types[i] = parseType(words[1], out lengths[i]);
				// The key position is the number after '#', so "#3" gives 3, and a column without
				// one gets 0; a position repeated within one table makes SortedList.Add throw.
				keys[i] = words.Length > 2 ? int.Parse(words[2].Substring(1)) : 0;
				if (keys[i] > 0)
					keyLengths.Add(keys[i], lengths[i]);
			}
			LogColumnInfo[] result = new LogColumnInfo[columns.Length];
			// Fixed data starts at byte 4 of the record; in sysallocunits, auid takes 4, type 12,
			// ownerid 13 and status 21.
			int fixedOffset = 4;
			int variable = 0;
			for (int i = 0; i < columns.Length; i++)
			{
				// Key columns (all fixed length) follow the status byte of the key row in key order.
				int keyOffset = 1;
				// keyLengths is sorted by key position, so this adds up the lengths of all lower
				// keys: in syscolpars, id gets 1, number 1 + 4 = 5 and colid 5 + 2 = 7.
				foreach (KeyValuePair<int, int> key in keyLengths)
					if (key.Key < keys[i])
						keyOffset += key.Value;
				// Only the length from parseType decides this, so char, nchar and binary are
				// fixed, while sysname, sql_variant, image and varbinary are variable.
				bool isFixed = lengths[i] > 0;
				LogColumnInfo column = version <= 8 ? (LogColumnInfo)new ColumnInfo_2000() : new ColumnInfo_2005();
				// Variable columns are numbered -1, -2, ... among variable columns only: in
				// syscolpars, name gets -1 and idtval -2. Non-key columns pass a key offset of 0.
				column.InitBase(i + 1, columns[i].Split(' ')[0], types[i], isFixed ? lengths[i] : -1, isFixed ? fixedOffset : -++variable, i + 1,
					keys[i], keys[i] > 0 ? keyOffset : 0);
				// Fixed offsets skip variable columns, so in sysowners type gets offset 8 right
				// after id, even though name stands between them.
				if (isFixed)
					fixedOffset += lengths[i];
				result[i] = column;
			}
			return new Table(objectId, parts[0], result);
		}

		/// <summary>
		/// The column type and its stored length, 0 for variable-length types.
		/// </summary>
		private static ColumnType parseType(string text, out int length)
		{
			int size = 0;
			int paren = text.IndexOf('(');
			if (paren > 0)
			{
				// This reads the digits between the parentheses, so "binary(6)" gives 6; a '(' at
				// index 0 is not treated as a size.
				size = int.Parse(text.Substring(paren + 1, text.Length - paren - 2));
				text = text.Substring(0, paren);
			}
			switch (text)
			{
				case "tinyint": length = 1; return ColumnType.Tinyint;
				case "smallint": length = 2; return ColumnType.Smallint;
				case "int": length = 4; return ColumnType.Int;
				case "bigint": length = 8; return ColumnType.Bigint;
				case "datetime": length = 8; return ColumnType.Datetime;
				case "char": length = size; return ColumnType.Char;
				// nchar stores two bytes per character, so nchar(128) takes 256 bytes.
				case "nchar": length = 2 * size; return ColumnType.Nchar;
				case "binary": length = size; return ColumnType.Binary;
				case "sysname": length = 0; return ColumnType.Nvarchar;
				case "sql_variant": length = 0; return ColumnType.SqlVariant;
				case "image": length = 0; return ColumnType.img;
			}
			// Any other type name, such as varbinary, falls through to a variable-length
			// varbinary.
			length = 0;
			return ColumnType.Varbinary;
		}
	}
}
