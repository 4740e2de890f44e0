/*
 * Exercises the scripting wrappers through their callback enumerations, where a callback returning
 * false stops the walk, and checks that counts and values match the reader underneath. The config
 * test saves to a temporary file and then reopens it with a new wrapper, so its assertions check
 * what was persisted rather than what the instance still holds in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.Wrappers;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.Wrappers
{
	// The scripting wrappers over a loaded log and over a config file of servers.
	public class ScriptingTests
	{
		[Fact]
		public void LogWrapperEnumeratesTheLoadedLog()
		{
			LogReaderSQL reader = SampleLog.Reader;
			// Both log tests wrap the shared SampleLog.Reader, and the counts below are compared
			// against that reader's own lists.
			LogReaderSSWrapper log = new LogReaderSSWrapper(reader);
			List<CommandWrapper> commands = new List<CommandWrapper>();
			log.EnumCommands(delegate(object data) { commands.Add((CommandWrapper)data); return true; });
			int records = 0, files = 0;
			log.EnumRecords(delegate(object data) { records++; return true; });
			log.EnumLogFiles(delegate(object data) { files++; return true; });
			Assert.Equal(reader.Commands.Count, commands.Count);
			Assert.Equal(reader.Records.Count, records);
			Assert.Equal(1, files);

			// A date range holds only the transactions that overlap it.
			List<TransactionWrapper> all = new List<TransactionWrapper>(), late = new List<TransactionWrapper>();
			log.EnumTransactions(delegate(object data) { all.Add((TransactionWrapper)data); return true; });
			// Only transactions with a begin time are candidates, since a missing begin time is
			// DateTime.MinValue and cannot anchor a range.
			TransactionWrapper middle = all.FindAll(delegate(TransactionWrapper t) { return t.BeginTime != DateTime.MinValue; })[all.Count / 2];
			// Starting one millisecond before the chosen transaction begins puts that transaction
			// inside the range.
			DateTime after = middle.BeginTime.AddMilliseconds(-1);
			log.EnumTransactions(delegate(object data) { late.Add((TransactionWrapper)data); return true; }, after, DateTime.MaxValue);
			Assert.Contains(late, delegate(TransactionWrapper t) { return t.TransactionID == middle.TransactionID; });
			// A transaction with no end time (MinValue) is accepted; any other must end after the
			// range start.
			Assert.All(late, delegate(TransactionWrapper t) { Assert.True(t.EndTime == DateTime.MinValue || t.EndTime > after); });
			// Narrowing the range must leave out at least one transaction.
			Assert.True(late.Count < all.Count);

			// An update shows its row's old and new values; a record lists its properties.
			CommandWrapper update = commands.Find(delegate(CommandWrapper c) { return c.Name.ToUpper().Contains("UPDATE"); });
			ColumnWrapper[] columns = update.Columns;
			Assert.NotEmpty(columns);
			// The lookup is expected to ignore a leading space and letter case and return the very
			// same column instance.
			Assert.Same(columns[0], update.GetColumn(" " + columns[0].Name.ToUpper()));
			Assert.Contains(columns, delegate(ColumnWrapper c) { return !Equals(update.GetColumnOldValue(c.Name), update.GetColumnNewValue(c.Name)); });
			// An unknown column name yields DBNull.Value rather than throwing.
			Assert.Equal(DBNull.Value, update.GetColumnOldValue("no such column"));
			// Returning false checks only the first record.
			log.EnumRecords(delegate(object data) { Assert.NotEmpty(((RecordWrapper)data).GetRecordProperties()); return false; });
		}

		[Fact]
		public void DateRangeEnumerationsStopWhereTheCallbackSaysFalse()
		{
			LogReaderSSWrapper log = new LogReaderSSWrapper(SampleLog.Reader);
			int records = 0, transactions = 0;
			// The third call sees 3 < 3 as false and stops the walk, so the count settles at
			// exactly 3.
			log.EnumRecords(delegate(object data) { return ++records < 3; }, DateTime.MinValue, DateTime.MaxValue);
			log.EnumTransactions(delegate(object data) { return ++transactions < 3; }, DateTime.MinValue, DateTime.MaxValue);
			Assert.Equal(3, records);
			Assert.Equal(3, transactions);
		}

		[Fact]
		public void ConfigWrapperKeepsRegisteredServers()
		{
			// A fresh GUID-named file keeps runs from reading each other's servers.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
			try
			{
				ConnectParams sql = new ConnectParams();
				sql.Server = "127.0.0.1,14335";
				sql.NTAuth = false;
				sql.Login = "sa";
				sql.Password = "x";
				ConfigWrapper config = new ConfigWrapper(file);
				config.RegisterServer(new ServerWrapper(sql, "Group 1"));
				// Registering the same server twice throws.
				Assert.Throws<Exception>(delegate { config.RegisterServer(new ServerWrapper(sql, "Group 1")); });
				config.Save();
				// The saved file must not hold the password as plain text.
				Assert.DoesNotContain("Password=\"x\"", File.ReadAllText(file));

				config = new ConfigWrapper(file);
				ConnectParams found = new ConnectParams();
				// The trailing space is expected to still match the registered server.
				found.Server = "127.0.0.1,14335 ";
				config.LoadConnectionInfo(found);
				Assert.Equal("sa", found.Login);
				Assert.Equal("x", found.Password);
				Assert.False(found.NTAuth);
				ConnectParams unknown = new ConnectParams();
				unknown.Server = "nowhere";
				Assert.Throws<Exception>(delegate { config.LoadConnectionInfo(unknown); });

				List<ServerWrapper> servers = new List<ServerWrapper>();
				config.EnumServers(delegate(object data) { servers.Add((ServerWrapper)data); return true; });
				Assert.Equal("Group 1", servers[0].Group);
				config.UnregisterServer(servers[0]);
				config.Save();
				servers.Clear();
				new ConfigWrapper(file).EnumServers(delegate(object data) { servers.Add((ServerWrapper)data); return true; });
				Assert.Empty(servers);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
