using System.Data;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	public class RestoreTableWizardTests
	{
		/// <summary>
		/// The sample log drops and truncates no table, so the table step offers nothing. The input
		/// is made instead: a schema-change record of the log (a catalog row update at record 955)
		/// taken as the drop of Dinners, whose rows the log inserted before it.
		/// </summary>
		[Fact]
		public void RestoresTheRowsATableHadAtItsDrop()
		{
			LogReaderSQL reader = SampleLog.Load();
			LogRecord drop = reader.Records[955];
			drop.DDLInfo.OldObjectInfo = reader.Records[reader.Commands[3].RecordIndex].GetObjectInfo(false);
			using (StandIn server = new StandIn())
			using (RestoreTableWizard wizard = new RestoreTableWizard(reader))
			{
				wizard.SetRecord(drop);
				wizard.Show();
				Button next = Ui.Find<Button>(wizard, "btnNext");
				next.PerformClick();
				Ui.WaitFor(() => Ui.Find<Control>(wizard, "TableStep").Visible);
				Assert.False(next.Enabled);
				wizard.SelectStep("Connection");
				Ui.Find<ComboBox>(wizard, "m_ServerName").Text = server.Server;
				Ui.Find<RadioButton>(wizard, "m_checkSql").Checked = true;
				Ui.Find<TextBox>(wizard, "m_login").Text = "sa";
				Ui.Find<TextBox>(wizard, "m_password").Text = "x";
				Ui.Find<ComboBox>(wizard, "m_dbList").Text = StandIn.Database;
				next.PerformClick();
				Ui.WaitFor(() => Ui.Find<Control>(wizard, "FinishStep").Visible, 60000);
				Assert.Equal(26, wizard.Properties.RestoreRowCount);
				DataTable rows = server.Select("SELECT DinnerID, Title FROM [dbo].[Dinners]");
				Assert.Equal(26, rows.Rows.Count);
				Assert.Equal("Anoter Dinner at 24/08/2012 10:11:36", rows.Select("DinnerID = 4")[0]["Title"]);
			}
		}
	}
}
