/*
 * Reads the sample database online through a StandIn server and compares the result with the
 * offline reading in SampleLog.Reader. The read is done both without the agent procedures and with
 * those registered by AddAgent. Load builds OnlineParameters for sample2008 and calls LoadOnline.
 * assertSameAsOffline compares counts, sampled record keys and the undo script of command 1. The
 * live test appends a virtual log file to a copied log with SampleLog.AddVirtualLogFiles and
 * watches the shown grid grow. DatabaseDataReader pages are checked against the data file's bytes.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.Tests.UI;
using Quest.LogReader.SqlServer.UI;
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
				// Four procedures are added, each named xp_qlr_ plus its suffix and all served
				// from the same DLL.
				foreach (string name in new[] { "version", "logfile", "loginfo", "logread" })
					new SqlCommand("EXEC sp_addextendedproc 'xp_qlr_" + name + "', 'xp_QuestLogReader.dll'", c).ExecuteNonQuery();
			}
		}

		internal static LogReaderSQL Load(StandIn server, bool agent)
		{
			OnlineParameters p = new OnlineParameters();
			p.ConnectParams = server.Connect("sample2008");
			// With this set but no procedures registered, LoadOnline throws, as
			// AgentReadFailsWhenTheAgentIsMissing checks.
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
			// Records 0, 97, 194 and so on are compared by CurrentKey.
			for (int i = 0; i < offline.Records.Count; i += 97)
				Assert.Equal(offline.Records[i].CurrentKey, online.Records[i].CurrentKey);
			Assert.True(online.IsActiveLog);
			// the update of dinner 1, rebuilt from the data file's pages read after the load
			Assert.Equal(undoOfDinnerUpdate(offline), undoOfDinnerUpdate(online));
		}

		private static string undoOfDinnerUpdate(LogReaderSQL reader)
		{
			LogRecord record = reader.Records[reader.Commands[1].RecordIndex];
			ObjectInfo info = record.GetObjectInfo(false);
			reader.ParseRecordData(ref record, ref info);
			// ReconstructRecord is called whether or not parsing already left the record
			// reconstructed.
			reader.ReconstructRecord(ref record, ref info, null);
			return ScriptGenerator.GetUndoSQL(record, info, true);
		}

		[Fact]
		public void OnlineReadShowsTheOfflineRecordsWithAndWithoutTheAgent()
		{
			using (StandIn server = new StandIn())
			{
				assertSameAsOffline(Load(server, false));
				AddAgent(server);
				// The agent is added between the two loads on the same server, so the second read
				// goes through it.
				assertSameAsOffline(Load(server, true));
			}
		}

		[Fact]
		public void AgentReadFailsWhenTheAgentIsMissing()
		{
			using (StandIn server = new StandIn())
				Assert.Equal(Settings.GetString("Error_AgentNotInstalled"), Assert.Throws<Exception>(() => Load(server, true)).Message);
		}

		[Fact]
		public void LiveMonitoringShowsTheRecordsTheLogGoesOnWithOnceUntilStopped()
		{
			// After an online read, the container's tracer thread polls DBCC LOG for what
			// follows the last record read and appends it to the shown mode.
			string folder = StandIn.CopyOfSample("live");
			// The interval is saved so the finally block can restore it for other tests.
			TimeSpan interval = Settings.RefreshInterval;
			using (StandIn server = new StandIn(folder))
			using (MainWindow window = new MainWindow())
			{
				try
				{
					Settings.RefreshInterval = TimeSpan.FromSeconds(1);
					LogReaderSQL reader = Load(server, false);
					long count = reader.Records.Count;
					window.Container.ResetData(reader, ResetDataReason.Open);
					GridView rows = (GridView)Ui.Find<GridControl>(window.ShowMode("LogFull"), "m_grid").MainView;
					// Pumping lets the grid fill before its rows are counted.
					Ui.Pump(2500);
					Assert.Equal(count, rows.DataRowCount);

					// The copy gets the next sequence number, and the copied virtual log file's
					// number is returned.
					uint copied = SampleLog.AddVirtualLogFiles(Path.Combine(folder, "sample2008_log.ldf"), 1);
					long added = 0;
					// The records that should appear are those the first read found in the copied
					// virtual log file, matched by the LSN's file part. For example, 30 such
					// records make count + 30 rows.
					for (long i = 0; i < count; i++)
					{
						if (reader.Records[i].CurrentKey.ToSqlLsn().FileId == copied)
							added++;
					}
					Ui.WaitFor(delegate { return rows.DataRowCount == count + added; });
					Ui.Pump(2500);
					Assert.Equal(count + added, reader.Records.Count);
					Assert.Equal(count + added, rows.DataRowCount);

					// Stop, pressed while the tracer waits for its next poll, holds that poll too.
					Settings.RefreshInterval = TimeSpan.FromSeconds(3);
					Ui.Pump(2000);
					window.Container.ExecuteAction(ActionCode.TraceStop);
					Ui.Pump();
					// A further virtual log file is added after Stop, and the record count must
					// stay the same through the next 4 seconds.
					SampleLog.AddVirtualLogFiles(Path.Combine(folder, "sample2008_log.ldf"), 1);
					Ui.Pump(4000);
					Assert.Equal(count + added, reader.Records.Count);
				}
				finally
				{
					// Runs even when an assertion fails, closing the data before the window is
					// disposed and restoring the interval.
					window.Container.ResetData(null, ResetDataReason.Close);
					Settings.RefreshInterval = interval;
				}
			}
		}

		[Fact]
		public void DatabaseDataReaderGivesTheFilePages()
		{
			byte[] file = File.ReadAllBytes(SampleData.GetFile("sample2008.mdf"));
			using (StandIn server = new StandIn())
			{
				// The same checks run once without and once with the agent procedures.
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
							// Every 61st byte of each page is compared with the data file, where
							// page n starts at n * Page.Size.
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
