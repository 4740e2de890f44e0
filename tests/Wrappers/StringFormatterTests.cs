using Quest.LogReader.SqlServer.Wrappers;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.Wrappers
{
	// The config file keeps a registered server's password only in this form (ConfigWrapper, ImportFromFile).
	public class StringFormatterTests
	{
		[Fact]
		public void StoredPasswordIsNotPlainAndReadsBack()
		{
			string stored = StringFormatter.FormatString("s3cret pässword");
			Assert.NotEqual("s3cret pässword", stored);
			Assert.Equal("s3cret pässword", StringFormatter.UnFormatString(stored));
		}
	}
}
