/*
 * Reads the sample log file straight from disk and checks three of its on-disk structures. The
 * file header page at offset 0 is parsed as a FileHeaderRow. The LOG_FILE_HEADER records are
 * followed from one to the next by adding each one's FileSize to its StartOffset. A
 * LOG_BLOCK_HEADER is read from a raw 512-byte sector. Each test opens the file on its own, and
 * m_ldf comes from SampleData, which unzips it once per run.
 */
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.DatabaseReader
{
	// The log file of the NerdDinner database: file header page, virtual log file headers and
	// log block headers as the log reader scans them.
	public class LogFileTests
	{
		private readonly string m_ldf = SampleData.GetFile("sample2008_log.ldf");

		[Fact]
		public void FileHeaderPageDescribesTheLog()
		{
			// Only the first page is read, because the header is row 0 of the page at offset 0.
			byte[] data = new byte[Page.Size];
			using (FileStream stream = File.OpenRead(m_ldf))
				stream.Read(data, 0, data.Length);
			FileHeaderRow header = new FileHeaderRow(new Page(data).GetRow(0));
			Assert.Equal(2, header.FileID);
			Assert.Equal(10, header.Growth);
			Assert.Equal(DbFileStatus.IsGrowthRelative, header.Status & DbFileStatus.IsGrowthRelative);
			Assert.Equal(0x10000000, header.MaxSize);
		}

		[Fact]
		public void VirtualLogFilesChainThroughTheFile()
		{
			using (ReadFileStream stream = new ReadFileStream(m_ldf, null))
			{
				// The first virtual log file begins right after the 0x2000-byte header page area,
				// and its StartOffset is asserted to equal this position.
				stream.Position = 0x2000;
				LOG_FILE_HEADER first = (LOG_FILE_HEADER)DataReader.ReadStruct(stream, typeof(LOG_FILE_HEADER));
				Assert.Equal(0x15u, first.FileSeqNo);
				Assert.Equal(0x80, first.Parity);
				Assert.Equal(0x2000L, first.StartOffset);
				// StartOffset plus FileSize gives where the next header starts: 0x2000 plus the
				// first FileSize.
				stream.Position = first.StartOffset + first.FileSize;
				LOG_FILE_HEADER second = (LOG_FILE_HEADER)DataReader.ReadStruct(stream, typeof(LOG_FILE_HEADER));
				// The second header carries a lower sequence number than the first, so file order
				// is not sequence order.
				Assert.Equal(0x14u, second.FileSeqNo);
				Assert.Equal(0x40, second.Parity);
				// The second virtual log file ends exactly at the end of the stream, so the file
				// holds two of them.
				Assert.Equal(stream.Length, second.StartOffset + second.FileSize);
			}
		}

		[Fact]
		public void BlockHeaderLocatesItsRecords()
		{
			byte[] sector = new byte[512];
			using (FileStream stream = File.OpenRead(m_ldf))
			{
				// The first block lies 8192 bytes into the first virtual log file: 0x2000 + 0x2000
				// = 0x4000.
				stream.Position = 0x4000;
				stream.Read(sector, 0, sector.Length);
			}
			LOG_BLOCK_HEADER block = (LOG_BLOCK_HEADER)DataReader.ReadStruct(sector, 0, typeof(LOG_BLOCK_HEADER));
			// First sector of a block (0x10) written in the pass with parity 0x80.
			Assert.Equal(0x90, block.Parity);
			Assert.Equal("00000015:00000010:0001", block.StartLsn.ToString());
			Assert.Equal(0x3400, block.TotalSize);
			Assert.Equal(213, block.NoOfRecords);
			// The slot array of 213 two-byte offsets lies at the block's end. Its start must fall
			// within TotalSize and no further back than the slots plus one sector: 0x3400 - 426 -
			// 512 = 12374.
			Assert.True(block.OffsetSlotArray <= block.TotalSize && block.OffsetSlotArray >= block.TotalSize - 2 * block.NoOfRecords - 512);
		}
	}
}
