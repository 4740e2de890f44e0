using System;
using System.Collections.Generic;
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.DatabaseReader
{
	// A detached SQL Server 2008 database (NerdDinner, version 655): file header, boot page,
	// catalogs and table rows read straight from its data file.
	public class DetachDataReaderTests : IDisposable
	{
		private readonly string m_mdf = SampleData.GetFile("sample2008.mdf");
		private readonly string m_ldf = SampleData.GetFile("sample2008_log.ldf");
		private readonly DetachDataReader m_reader = new DetachDataReader();

		public DetachDataReaderTests()
		{
			m_reader.Open(m_mdf, new[] { m_ldf });
		}

		public void Dispose()
		{
			m_reader.Close();
		}

		[Fact]
		public void FileHeadersTellPrimaryFromLog()
		{
			Assert.Equal(DbFileType.Primary, DetachDataReader.TestFileType(m_mdf));
			Assert.Equal(DbFileType.Log, DetachDataReader.TestFileType(m_ldf));
			string notDatabase = Path.GetTempFileName();
			File.WriteAllBytes(notDatabase, new byte[Page.Size]);
			Assert.Throws<InvalidDataException>(() => DetachDataReader.TestFileType(notDatabase));
			// The same header with file id 3 (bytes 222-223 of this file) is a secondary file.
			byte[] header = new byte[Page.Size];
			using (FileStream stream = File.OpenRead(m_mdf))
				stream.Read(header, 0, header.Length);
			header[222] = 3;
			File.WriteAllBytes(notDatabase, header);
			Assert.Equal(DbFileType.Secondary, DetachDataReader.TestFileType(notDatabase));
			File.Delete(notDatabase);
		}

		[Fact]
		public void BootPageGivesVersionsNameAndStatus()
		{
			DatabaseInfo info = m_reader.GetDatabaseInfo();
			Assert.Equal(655, info.Version);
			Assert.Equal(10, m_reader.ServerVersion);
			Assert.EndsWith(@"\APP_DATA\NERDDINNER.MDF", m_reader.DatabaseName);
			Assert.Equal(new SQL_LSN(), info.VersionChangeLSN);
			// sysdatabases status bit 0x400000: the database shrinks itself.
			Assert.Equal(DbSysStatus.IsAutoShrink, info.Status & DbSysStatus.IsAutoShrink);
		}

		[Fact]
		public void PrimaryFileListsTheDatabaseFiles()
		{
			List<DetachDataReader.DbFileInfo> files = m_reader.Files;
			Assert.Equal(2, files.Count);
			Assert.Equal(DbFileType.Primary, files[0].Type);
			Assert.Equal("NerdDinner", files[0].LogicalName);
			Assert.Equal(m_mdf, files[0].FileName);
			Assert.Equal(DbFileType.Log, files[1].Type);
			Assert.Equal("NerdDinner_log", files[1].LogicalName);
			Assert.EndsWith(@"\App_Data\NerdDinner_log.ldf", files[1].OriginalName);
			// The log is found by the file id in its header, not by its name.
			Assert.Equal(m_ldf, files[1].FileName);
		}

		[Fact]
		public void CatalogsListUserTablesWithTheirColumns()
		{
			SystemTables catalogs = new SystemTables(m_reader);
			Dictionary<string, int> tables = new Dictionary<string, int>();
			foreach (TableRow row in catalogs.GetInternalTable((int)SystemTableID.sys_sysschobjs).Rows)
				if ((string)row["type"] == "U ")
					tables.Add((string)row["name"], (int)row["id"]);
			Assert.Equal(new[] { "Dinners", "RSVP" }, new List<string>(tables.Keys).ToArray());

			Table dinners = TableReader.CreateTable(catalogs, tables["Dinners"], true);
			List<string> names = new List<string>();
			foreach (var column in dinners.Columns)
				names.Add(column.Name);
			Assert.Equal(new[] { "DinnerID", "Title", "EventDate", "Description", "HostedBy", "ContactPhone", "Address", "Country", "Latitude", "Longitude" }, names.ToArray());
			// The identity primary key is the clustered key, stored first in the record.
			Assert.Equal(1, dinners.Columns[0].KeyId);
			Assert.Equal(4, dinners.Columns[0].Offset);
			Assert.True(dinners.Columns[0].IsIdentity);
		}

		[Fact]
		public void SystemTableLayoutsAgreeWithSysrscols()
		{
			// sysrscols also describes the rowsets of the system tables: leaf offset and null bit
			// in the low halves, key ordinal and key row offset (high half of offset).
			SystemTables catalogs = new SystemTables(m_reader);
			int checkedColumns = 0;
			foreach (SystemTableID id in new[] { SystemTableID.sys_sysrscols, SystemTableID.sysrowsets, SystemTableID.sysallocunits,
				SystemTableID.sysowners, SystemTableID.sysschobjs, SystemTableID.syscolpars, SystemTableID.sysscalartypes, SystemTableID.sysidxstats,
				SystemTableID.sysiscols, SystemTableID.sysobjvalues, SystemTableID.sysclsobjs, SystemTableID.syssingleobjrefs })
			{
				ITableDataReader reader = m_reader.OpenReader((int)id);
				var columns = reader.Table.Columns;
				reader.Close();
				long rowset = 0;
				foreach (TableRow row in catalogs.GetInternalTable((int)SystemTableID.sysrowsets).Rows)
					if ((int)row["idmajor"] == (int)id && (int)row["idminor"] == 1)
						rowset = (long)row["rowsetid"];
				foreach (TableRow row in catalogs.GetInternalTable((int)SystemTableID.sys_sysrscols).Rows)
				{
					if ((long)row["rsid"] != rowset)
						continue;
					var column = columns[(int)row["rscolid"] - 1];
					int offset = (int)row["offset"];
					Assert.Equal((short)offset, column.Offset);
					Assert.Equal((int)row["nullbit"], column.Nullbit);
					Assert.Equal((short)row["ordkey"], column.KeyId);
					Assert.Equal(column.KeyId == 0 ? 0 : offset >> 16, column.KeyOffset);
					checkedColumns++;
				}
			}
			Assert.Equal(131, checkedColumns);
		}

		[Fact]
		public void TableRowsReadBackWithTheirValues()
		{
			SystemTables catalogs = new SystemTables(m_reader);
			int id = 0;
			foreach (TableRow row in catalogs.GetInternalTable((int)SystemTableID.sys_sysschobjs).Rows)
				if ((string)row["name"] == "Dinners")
					id = (int)row["id"];
			long rowCount = 0;
			foreach (TableRow row in catalogs.GetInternalTable((int)SystemTableID.sys_sysrowsets).Rows)
				if ((int)row["idmajor"] == id)
					rowCount = (long)row["rcrows"];
			Table dinners = TableReader.CreateTable(catalogs, id, true);

			List<object[]> rows = new List<object[]>();
			using (TableDataReaderEx reader = new TableDataReaderEx(catalogs, dinners, m_reader, m_reader, null))
			{
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					rows.Add(values);
				}
				// 12 rows, as sysrowsets counts: the ghost of a deleted dinner on page 1:109, which
				// PFS marks free, is not a row of the table.
				Assert.Equal(12L, rowCount);
				Assert.Equal(12, reader.RecordsAffected);
			}
			object[] dinner = rows.Find(r => (int)r[0] == 1);
			Assert.Equal(new object[] { 1, ".Net Futures", new DateTime(2012, 8, 25, 11, 0, 0), "New Description", "MK", "123456789", "Blackburn", "UK", 53.750353, -2.482524 }, dinner);
			Assert.Null(rows.Find(r => (string)r[1] == "Anoter Dinner at 29/08/2012 09:31:17"));
		}
	}
}
