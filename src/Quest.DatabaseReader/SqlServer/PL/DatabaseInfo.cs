using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Quest.DatabaseReader.SqlServer.PL
{
	[Flags]
	public enum DbSysStatus
	{
		None = 0,
		IsAutoShrink = 0x400000
	}

	/// <summary>
	/// The leading part of the boot page row (page 9 of the primary file), with the record
	/// header; fields nobody reads are kept as filler.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class DBINFO
	{
		private int m_recordHeader;
		internal short dbi_version;
		internal short dbi_createVersion;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
		private byte[] m_filler1;
		internal int dbi_status;
		internal int dbi_nextid;
		internal long dbi_crdate;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		internal byte[] dbi_dbname;
		private int m_filler2;
		internal short dbi_dbid;
		internal short dbi_cmptlevel;
		internal long dbi_maxDbTimestamp;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		private byte[] m_filler3;
		internal SQL_LSN dbi_checkptLSN;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
		private byte[] m_filler4;
		internal Guid dbi_familyGUID;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 92)]
		private byte[] m_filler5;
		internal PAGE_ID dbi_firstSysIndexes;
		internal short dbi_firstSysIndexesVersion;
		internal SQL_LSN dbi_oldestBackupXactLSN;
		internal SQL_LSN dbi_versionChangeLSN;
	}

	/// <summary>
	/// Database properties from the boot page.
	/// </summary>
	public class DatabaseInfo
	{
		private DBINFO m_info;

		public DatabaseInfo(DBINFO dbinfo)
		{
			m_info = dbinfo;
		}

		/// <summary>
		/// The boot page: page 9 of file 1.
		/// </summary>
		public static PAGE_ID BootPage
		{
			get { return new PAGE_ID(9, 1); }
		}

		/// <summary>
		/// On-disk version of the database (539 for 2000, 611 for 2005, 655 for 2008, 661 for 2008 R2...).
		/// </summary>
		public int Version { get { return m_info.dbi_version; } }

		/// <summary>
		/// Major version of the server that wrote the database: 8 (2000), 9 (2005), 10 (2008 and
		/// 2008 R2), 11...
		/// </summary>
		public int ServerVersion
		{
			get
			{
				int version = Version;
				if (version < 539) return 7;
				if (version < 611) return 8;
				if (version < 655) return 9;
				if (version < 706) return 10;
				if (version < 782) return 11;
				return 12;
			}
		}

		public int DatabaseId { get { return m_info.dbi_dbid; } }

		/// <summary>
		/// The name; the rest of the field is padded with 0x20 bytes (read as U+2020 pairs).
		/// </summary>
		public string DatabaseName
		{
			get { return Encoding.Unicode.GetString(m_info.dbi_dbname).TrimEnd('\u2020', ' ', '\0'); }
		}

		public DbSysStatus Status { get { return (DbSysStatus)m_info.dbi_status; } }

		public Guid DatabaseFamilyID { get { return m_info.dbi_familyGUID; } }

		/// <summary>
		/// Where the database was upgraded to its current version; empty when never upgraded.
		/// </summary>
		public SQL_LSN VersionChangeLSN { get { return m_info.dbi_versionChangeLSN; } }

		/// <summary>
		/// First page of sysindexes (version 8) or of sysallocunits (later versions).
		/// </summary>
		public PAGE_ID FirstSysIndexes { get { return m_info.dbi_firstSysIndexes; } }
	}
}
