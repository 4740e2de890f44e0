using System.Data.SqlClient;
using System.IO;
using System.Threading;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.Server
{
	// The sample database served by the SQL Server stand-in, read online as the read-log wizard's
	// load step reads it.
	public class OnlineLoadTests
	{
		/// <summary>
		/// Registers the agent's procedures in master, as its installation does.
		/// </summary>
		internal static void AddAgent(StandIn server)
		{
			using (SqlConnection c = new SqlConnection(server.Connect("master").GetConnectionString()))
			{
				c.Open();
				foreach (string name in new[] { "version", "logfile", "loginfo", "logread" })
					new SqlCommand("EXEC sp_addextendedproc 'xp_qlr_" + name + "', 'xp_QuestLogReader.dll'", c).ExecuteNonQuery();
			}
		}

		internal static LogReaderSQL Load(StandIn server, bool agent)
		{
			OnlineParameters p = new OnlineParameters();
			p.ConnectParams = server.Connect("sample2008");
			p.IsAgentInstalled = agent;
			LogReaderSQL reader = new LogReaderSQL();
			reader.LoadOnline(p, null);
			return reader;
		}

		private static void assertSameAsOffline(LogReaderSQL online)
		{
			LogReaderSQL offline = SampleLog.Reader;
			Assert.Equal(offline.Records.Count, online.Records.Count);
			Assert.Equal(offline.Commands.Count, online.Commands.Count);
			for (int i = 0; i < offline.Records.Count; i += 97)
				Assert.Equal(offline.Records[i].CurrentKey, online.Records[i].CurrentKey);
			Assert.True(online.IsActiveLog);
		}

		[Fact]
		public void OnlineReadShowsTheOfflineRecordsWithAndWithoutTheAgent()
		{
			using (StandIn server = new StandIn())
			{
				assertSameAsOffline(Load(server, false));
				AddAgent(server);
				assertSameAsOffline(Load(server, true));
			}
		}

		[Fact]
		public void AgentReadFailsWhenTheAgentIsMissing()
		{
			using (StandIn server = new StandIn())
				Assert.ThrowsAny<System.Exception>(() => Load(server, true));
		}

		[Fact]
		public void LiveRefreshAddsOnlyNewRecords()
		{
			// Job 8: the tracer thread appends what DBCC LOG gives after the last record read.
			using (StandIn server = new StandIn())
			{
				LogReaderSQL reader = Load(server, false);
				long count = reader.Records.Count;
				reader.AppendFromDBCC();
				Assert.Equal(count, reader.Records.Count);
			}
		}

		[Fact]
		public void DatabaseDataReaderGivesTheFilePages()
		{
			byte[] file = File.ReadAllBytes(SampleData.GetFile("sample2008.mdf"));
			using (StandIn server = new StandIn())
			{
				for (int agent = 0; agent < 2; agent++)
				{
					if (agent == 1)
						AddAgent(server);
					using (SqlConnection c = new SqlConnection(server.Connect("sample2008").GetConnectionString()))
					{
						c.Open();
						DatabaseDataReader reader = new DatabaseDataReader();
						reader.Open(c, "sample2008");
						Assert.Equal(655, reader.GetDatabaseInfo().Version);
						foreach (int page in new[] { 1, 9, 153 })
						{
							byte[] data = reader.GetPage(new PAGE_ID(page, 1)).Data;
							Assert.Equal(Page.Size, data.Length);
							for (int i = 0; i < Page.Size; i += 61)
								Assert.Equal(file[page * Page.Size + i], data[i]);
						}
						reader.Close();
					}
				}
			}
		}
	}
}
