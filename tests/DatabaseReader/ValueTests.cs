/*
 * Decodes raw column bytes into .NET values with DataReader.ReadSqlValue and turns values into
 * T-SQL literals with ValueToSqlString. The read helper treats the whole array as one stored value
 * of the given type and scale. The Bit case calls ReadSqlValue directly so it can pass its own
 * third argument.
 */
using System;
using Quest.DatabaseReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.DatabaseReader
{
	// Stored values as the catalogs and row images hold them, and their SQL literals.
	public class ValueTests
	{
		private static object read(ColumnType type, int scale, params byte[] data)
		{
			// Offset 0 and length data.Length make the entire array one value, and 18 is passed in
			// the same position for every type.
			return DataReader.ReadSqlValue(data, 0, 0, data.Length, type, 18, scale, 0);
		}

		[Fact]
		public void FixedLengthValuesDecode()
		{
			Assert.Equal(-123.45m, read(ColumnType.Decimal, 2, 0, 0x39, 0x30, 0, 0));
			Assert.Equal(1.5m, read(ColumnType.Money, 0, 0x98, 0x3a, 0, 0, 0, 0, 0, 0));
			// datetime: 1/300 s ticks, then days since 1900-01-01.
			Assert.Equal(new DateTime(2012, 8, 23, 14, 41, 12, 287), read(ColumnType.Datetime, 0, 0xb6, 0x07, 0xf2, 0x00, 0xb6, 0xa0, 0, 0));
			// Date and Time come back as objects whose ToString gives the SQL form, not as
			// DateTime; SqlValueToValue turns a date into a DateTime in the literal test.
			Assert.Equal("2012-08-23", read(ColumnType.Date, 0, 0x11, 0x36, 0x0b).ToString());
			Assert.Equal("01:02:03.5", read(ColumnType.Time, 1, 0x73, 0x91, 0).ToString());
			Assert.Equal(true, DataReader.ReadSqlValue(new byte[] { 0x04 }, 0, 2, 1, ColumnType.Bit, 0, 0, 0));
		}

		[Fact]
		public void LiteralsAreValidTransactSql()
		{
			Assert.Equal("NULL", DataReader.ValueToSqlString(DBNull.Value));
			// Strings are N-prefixed, and an embedded quote is doubled.
			Assert.Equal("N'O''Brien'", DataReader.ValueToSqlString("O'Brien"));
			Assert.Equal("0x0A0B", DataReader.ValueToSqlString(new byte[] { 10, 11 }));
			// A DateTime becomes a quoted ISO form with milliseconds; a Date value becomes the
			// date only.
			Assert.Equal("'2012-08-25T11:00:00.000'", DataReader.ValueToSqlString(new DateTime(2012, 8, 25, 11, 0, 0)));
			Assert.Equal("'2012-08-23'", DataReader.ValueToSqlString(read(ColumnType.Date, 0, 0x11, 0x36, 0x0b)));
			Assert.Equal("-2.482524", DataReader.ValueToSqlString(-2.482524));
			Assert.Equal(new DateTime(2012, 8, 23), DataReader.SqlValueToValue(read(ColumnType.Date, 0, 0x11, 0x36, 0x0b)));
		}
	}
}
