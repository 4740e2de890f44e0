/*
 * Each test gets its own BackupDataReader, opened on backup set 1 of the sample file, with the
 * pages it reads kept in a MemoryPages store on a temporary file; Dispose closes the reader before
 * disposing that store. Most tests query that shared reader directly, or through SystemTables and
 * TableDataReaderEx, which take it as their page source. The block test bypasses the reader and
 * parses the backup file's raw blocks with DataReader.ReadStruct, using findBlock to locate them.
 * The log backup test builds its own LogReaderSQL from two other sample files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.DatabaseReader.SqlServer.PL.Memory;
using Quest.LogReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.DatabaseReader
{
	// A native full backup of database dbareports (SQL Server 2008 R2, version 661): its
	// configuration, its pages served as a database, and the blocks the log reader reads; and a
	// full backup read with its log backup.
	public class BackupTests : IDisposable
	{
		private readonly string m_bak = SampleData.GetFile("sample2008r2_dbareports.bak");
		private readonly MemoryPages m_pages = new MemoryPages(Path.GetTempFileName());
		private readonly BackupDataReader m_reader;

		public BackupTests()
		{
			m_reader = new BackupDataReader(m_pages);
			// Set 1 is the first backup set of the file; 0 picks the last set, and a number past
			// the sets throws InvalidDataException, as the boot page test checks.
			m_reader.Open(m_bak, 1, null);
		}

		public void Dispose()
		{
			m_reader.Close();
			m_pages.Dispose();
		}

		[Fact]
		public void NativeBackupsAreToldFromCompressedBackupsAndOtherFiles()
		{
			Assert.Equal(BackupType.SQLSERVER, BackupDataReader.TestBackupType(m_bak));
			Assert.Equal(BackupType.None, BackupDataReader.TestBackupType(SampleData.GetFile("sample2008.mdf")));
			string compressed = Path.GetTempFileName();
			// The file is 512 bytes: the 8-character signature followed by 504 zero characters.
			// TestBackupType recognises it as compressed by that signature, but Open refuses it.
			File.WriteAllBytes(compressed, Encoding.ASCII.GetBytes("MSSQLBAK" + new string('\0', 504)));
			Assert.Equal(BackupType.NativeCompressed, BackupDataReader.TestBackupType(compressed));
			Assert.Throws<InvalidDataException>(() => new BackupDataReader(m_pages).Open(compressed, 1, null));
			File.Delete(compressed);
			// The maker's own format is recognised in no file.
			Assert.Throws<SlsStream.SlsStreamException>(() => new SlsStream(m_pages, null).Open(m_bak, string.Empty, 1));
		}

		[Fact]
		public void FullBackupOfTheDatabaseItsBootPageNames()
		{
			Assert.Equal(SQL_BACKUP_TYPE.Full, m_reader.BackupInfo.BackupType);
			Assert.Equal("dbareports", m_reader.DatabaseName);
			Assert.Equal(661, m_reader.GetDatabaseInfo().Version);
			Assert.Equal(10, m_reader.ServerVersion);
			Assert.Equal(new Version(10, 50, 1600), m_reader.BackupInfo.ServerVersion);
			Assert.Equal(m_reader.GetDatabaseInfo().DatabaseFamilyID, m_reader.BackupInfo.DatabaseFamilyID);
			Assert.Equal("0000001c:00000022:005e", m_reader.BackupInfo.FirstLsn.ToString());
			Assert.Equal("0000001c:00000048:0001", m_reader.BackupInfo.LastLsn.ToString());
			// Set 0 is the last set of the file, here the only one.
			BackupDataReader last = new BackupDataReader(m_pages);
			last.Open(m_bak, 0, null);
			Assert.Equal(m_reader.BackupInfo.LastLsn, last.BackupInfo.LastLsn);
			Assert.Throws<InvalidDataException>(() => last.Open(m_bak, 2, null));
		}

		[Fact]
		public void OnlyDifferentialBackupsAreAppended()
		{
			InvalidDataException error = Assert.Throws<InvalidDataException>(() => m_reader.Append(m_bak, 1, null));
			Assert.Contains("differential", error.Message);
			// The failed Append leaves the information of the opened full backup as it was.
			Assert.Equal(SQL_BACKUP_TYPE.Full, m_reader.BackupInfo.BackupType);
		}

		[Fact]
		public void FullBackupWithAnUnflaggedPrefixIsReadWithItsLogBackup()
		{
			BackupParameters parameters = new BackupParameters();
			parameters.FullBackupFile = SampleData.GetFile("sample2008r2_stopat.bak");
			parameters.LogBackupFiles.Add(SampleData.GetFile("sample2008r2_stopat_1.trn"));
			LogReaderSQL reader = new LogReaderSQL();
			reader.LoadBackup(parameters, null);
			// The log backup goes on past the full backup's log with ten inserts into the table
			// that the full backup's pages describe.
			Assert.Equal(250, reader.Records.Count);
			Assert.Equal(10, reader.Commands.Count);
			Assert.Equal("dbo.steps", reader.Commands[9].ObjectName);
		}

		[Fact]
		public void CatalogsListUserTablesAndDataPagesGiveTheirRows()
		{
			SystemTables catalogs = new SystemTables(m_reader);
			Dictionary<string, int> tables = new Dictionary<string, int>();
			foreach (TableRow row in catalogs.GetInternalTable((int)SystemTableID.sys_sysschobjs).Rows)
				if ((string)row["type"] == "U ")
					tables.Add((string)row["name"], (int)row["id"]);
			foreach (string name in new[] { "InstanceList", "ServerInfo", "SQLInfo", "Clients", "Alerts", "AgentJobDetail", "DiskSpace", "SuspectPages", "Databases" })
				Assert.Contains(name, tables.Keys);

			Table databases = TableReader.CreateTable(catalogs, tables["Databases"], true);
			List<string> names = new List<string>();
			using (TableDataReaderEx reader = new TableDataReaderEx(catalogs, databases, m_reader, m_reader, null))
			{
				while (reader.Read())
					names.Add((string)reader["Name"]);
			}
			Assert.Equal(15, names.Count);
			Assert.Equal(new[] { "Cube_Query_History", "db1", "db2", "db3", "dbareports" }, names.GetRange(0, 5).ToArray());
		}

		[Fact]
		public void LogFileRecordAndLogBlockDescribeTheBackupsLog()
		{
			// Read as the log reader reads them: the structures follow the 4-byte block id.
			using (FileStream stream = File.OpenRead(m_bak))
			{
				long msci = findBlock(stream, "MSCI");
				MTF_MSCI_DBLK config = (MTF_MSCI_DBLK)DataReader.ReadStruct(stream, typeof(MTF_MSCI_DBLK));
				// OffsetToFirstEvent is counted from the start of the MSCI block, and the extra 4
				// bytes skip the stream's id, so the next read takes the MQCI stream header.
				stream.Position = msci + config.Header.OffsetToFirstEvent + 4;
				MTF_STREAM_HDR mqci = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));
				byte[] records = new byte[mqci.Length];
				stream.Read(records, 0, records.Length);
				SQL_FILE_INFO log = null;
				byte[] record = null;
				// Records are walked by the Size in their SQL_HEADER, and the file information
				// starts 8 bytes into a record. The loop stops at the first record whose header
				// type matches and whose file type is 2, which the assertions below treat as the
				// log.
				for (int offset = 0; log == null && offset < records.Length; )
				{
					SQL_HEADER header = (SQL_HEADER)DataReader.ReadStruct(records, offset, typeof(SQL_HEADER));
					record = DataReader.ExtractBytes(records, offset, (int)header.Size);
					SQL_FILE_INFO file = (SQL_FILE_INFO)DataReader.ReadStruct(record, 8, typeof(SQL_FILE_INFO));
					if (header.Type == 0x4E494653 && file.FileType == 2)
						log = file;
					offset += (int)header.Size;
				}
				// Name offsets are relative to the record. The loop exits right after finding the
				// log, so record still holds that file's record and is decoded rather than
				// records.
				Assert.Equal("dbareports_log", Encoding.Unicode.GetString(record, log.LogicalName.Offset, log.LogicalName.Size).TrimEnd('\0'));
				Assert.EndsWith(@"\dbareports_log.LDF", Encoding.Unicode.GetString(record, log.PhysicalName.Offset, log.PhysicalName.Size).TrimEnd('\0'));
				Assert.Equal(589824L, log.FileSize);
				Assert.True((log.Flags & 0x8) != 0);
				Assert.Equal(10L, log.GrowthIncrement);
				// 2L << 40 is 2,199,023,255,552, that is 2 TiB.
				Assert.Equal(2L << 40, log.MaximumSize);

				long mstl = findBlock(stream, "MSTL");
				MTF_MSTL_DBLK block = (MTF_MSTL_DBLK)DataReader.ReadStruct(stream, typeof(MTF_MSTL_DBLK));
				// LogHeader.Offset is counted from the start of the MSTL block, not from the
				// position after the id where findBlock left the stream.
				stream.Position = mstl + block.LogHeader.Offset;
				MSTL_LOG_HEADER_80 vlf = (MSTL_LOG_HEADER_80)DataReader.ReadStruct(stream, typeof(MSTL_LOG_HEADER_80));
				Assert.Equal(log.FileNumber, block.FileNumber);
				Assert.Equal(m_reader.BackupInfo.FirstLsn.FileId, vlf.SequenceNumber);
				Assert.Equal(8192L, vlf.StartOffset);
				Assert.Equal(0x40, vlf.Parity);
				Assert.Equal(new SQL_LSN(), vlf.CreationLsn);
			}
		}

		/// <summary>
		/// The first block of that id (blocks start at 512-byte boundaries here); the stream is
		/// left after the id.
		/// </summary>
		private static long findBlock(Stream stream, string blockId)
		{
			byte[] id = new byte[4];
			// The scan steps 512 bytes at a time from the start of the file. If no block has the
			// id, the first position where fewer than 4 bytes can be read is returned, so callers
			// get a position at or past the end rather than an error.
			for (long block = 0; ; block += 512)
			{
				stream.Position = block;
				if (stream.Read(id, 0, 4) < 4 || Encoding.ASCII.GetString(id) == blockId)
					return block;
			}
		}
	}
}
