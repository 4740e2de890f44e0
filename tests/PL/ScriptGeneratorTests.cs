using Quest.LogReader.SqlServer.PL;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.PL
{
	/// <summary>
	/// Undo and redo scripts of the sample log's known changes, made as the undo/redo wizard makes
	/// them: the row is parsed, rebuilt where parsing leaves it incomplete, then scripted.
	/// </summary>
	public class ScriptGeneratorTests
	{
		private const string DinnerUpdateWhere = " [HostedBy] = N'MK',  [ContactPhone] = N'123456789',  [Address] = N'Blackburn',  [Country] = N'UK',  [Latitude] = 53.750353,  [Longitude] = -2.482524 WHERE  [DinnerID] = 1";

		[Theory]
		// the update of dinner 1's description, the insert of dinner 4 and the delete of RSVP 4
		[InlineData(1, "UPDATE [dbo].[Dinners] SET  [Title] = N'.Net Futures',  [EventDate] = '2012-08-25T11:00:00.000',  [Description] = N'Talak about MVC', " + DinnerUpdateWhere,
			"UPDATE [dbo].[Dinners] SET  [Title] = N'.Net Futures',  [EventDate] = '2012-08-25T11:00:00.000',  [Description] = N'New Description', " + DinnerUpdateWhere)]
		[InlineData(3, "DELETE FROM [dbo].[Dinners] WHERE  [DinnerID] = 4",
			"SET IDENTITY_INSERT [dbo].[Dinners] ON\r\nINSERT INTO [dbo].[Dinners] (  [DinnerID],  [Title],  [EventDate],  [Description],  [HostedBy],  [ContactPhone],  [Address],  [Country],  [Latitude],  [Longitude]) VALUES (  4,  N'Anoter Dinner at 24/08/2012 10:11:36',  '2012-08-24T10:11:36.170',  N'Description of Anoter Dinner',  N'MK',  N'123456789',  N'Blackburn',  N'UK',  53.750353,  -2.482524) \r\nSET IDENTITY_INSERT [dbo].[Dinners] OFF")]
		[InlineData(40, "SET IDENTITY_INSERT [dbo].[RSVP] ON\r\nINSERT INTO [dbo].[RSVP] (  [RsvpID],  [DinnerID],  [AttendeeName]) VALUES (  4,  5,  N'Mr. A') \r\nSET IDENTITY_INSERT [dbo].[RSVP] OFF",
			"DELETE FROM [dbo].[RSVP] WHERE  [RsvpID] = 4")]
		public void UndoAndRedoOfAKnownChange(long command, string undo, string redo)
		{
			LogReaderSQL reader = SampleLog.Reader;
			LogRecord record = reader.Records[reader.Commands[command].RecordIndex];
			ObjectInfo info = record.GetObjectInfo(false);
			reader.ParseRecordData(ref record, ref info);
			if (!info.Reconstructed)
				reader.ReconstructRecord(ref record, ref info, null);
			Assert.Equal(undo, ScriptGenerator.GetUndoSQL(record, info, true).Trim(), ignoreLineEndingDifferences: true);
			Assert.Equal(redo, ScriptGenerator.GetRedoSQL(record, info, true).Trim(), ignoreLineEndingDifferences: true);
		}
	}
}
