/*
 * Checks LogLSN, the three-part log position of sequence number, block offset and slot. The tests
 * cover parsing and formatting in fn_dblog's colon form and ordering from the most to the least
 * significant part. They also cover stepping to the adjacent slot and agreement between the
 * byte-array, SQL_LSN and BinaryWriter/BinaryReader forms. PAGE_ID and SQLXDES string forms are
 * checked in the same fn_dblog style.
 */
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.DatabaseReader
{
	// Log positions order records and key paged collections; their string form is fn_dblog's.
	public class LogPositionTests
	{
		[Fact]
		public void StringFormRoundTripsAndOrdersByPart()
		{
			LogLSN lsn = new LogLSN("00000015:00000061:000f");
			Assert.Equal("00000015:00000061:000f", lsn.ToString());
			Assert.Equal(new LogLSN(0x15, 0x61, 0xf), lsn);
			// The sequence number is compared first, so a lower one orders earlier even with
			// larger later parts.
			Assert.True(new LogLSN(0x14, 0xffff, 0xffff) < lsn);
			Assert.True(new LogLSN(0x15, 0x62, 0) > lsn);
			Assert.True(LogLSN.MinValue < lsn && lsn < LogLSN.MaxValue);
			// A string without the slot part is rejected with FormatException.
			Assert.Throws<System.FormatException>(() => new LogLSN("15:61"));
		}

		[Fact]
		public void NextAndPreviousRecordMeetWithoutGap()
		{
			LogLSN lsn = new LogLSN(0x15, 0x61, 0);
			Assert.Equal(new LogLSN(0x15, 0x61, 1), lsn.NextRecord());
			// Stepping back from slot 0 borrows from the block offset, so 0x61:0000 becomes
			// 0x60:ffff, and the next assertion shows NextRecord undoes it.
			Assert.Equal(new LogLSN(0x15, 0x60, 0xffff), lsn.PrevRecord());
			Assert.Equal(lsn, lsn.PrevRecord().NextRecord());
		}

		[Fact]
		public void BinaryFormsAgree()
		{
			// On disk: sequence number, block offset, slot (little-endian 4 + 4 + 2 bytes).
			byte[] data = { 0x15, 0, 0, 0, 0x61, 0, 0, 0, 0x0f, 0 };
			LogLSN lsn = new LogLSN(data);
			Assert.Equal(new LogLSN((SQL_LSN)DataReader.ReadStruct(data, 0, typeof(SQL_LSN))), lsn);
			Assert.Equal(lsn, new LogLSN(lsn.ToSqlLsn()));
			MemoryStream stream = new MemoryStream();
			lsn.serialize(new BinaryWriter(stream));
			// serialize writes the same ten bytes that the constructor read.
			Assert.Equal(data, stream.ToArray());
			stream.Position = 0;
			Assert.Equal(lsn, new LogLSN(new BinaryReader(stream)));
		}

		[Fact]
		public void PageAndTransactionIdsKeepFnDblogForm()
		{
			Assert.Equal("0001:0000009a", new PAGE_ID(0x9a, 1).ToString());
			Assert.Equal(new PAGE_ID(9, 1), DatabaseInfo.BootPage);
			// A six-byte SQLXDES prints as four hex digits, a colon and eight hex digits, the same
			// shape as PAGE_ID's file:page form.
			SQLXDES xdes = (SQLXDES)DataReader.ReadStruct(new byte[] { 0xc0, 0x02, 0, 0, 0, 0 }, 0, typeof(SQLXDES));
			Assert.Equal("0000:000002c0", xdes.ToString());
			Assert.True(new SQLXDES().IsEmpty && !xdes.IsEmpty);
		}
	}
}
