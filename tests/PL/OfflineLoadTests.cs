using Quest.LogReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.PL
{
	public class OfflineLoadTests
	{
		[Fact]
		public void SampleLogGivesItsRecordsCommandsAndTransactions()
		{
			LogReaderSQL reader = SampleLog.Reader;
			Assert.Equal(2282, reader.Records.Count);
			Assert.Equal(129, reader.Commands.Count);
			Assert.Equal(129, reader.Transactions.Count);
			Assert.Equal(10, reader.ServerVersion);
		}
	}
}
