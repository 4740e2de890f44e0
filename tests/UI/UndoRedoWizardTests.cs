using System;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	public class UndoRedoWizardTests
	{
		[Fact]
		public void UndoOfAnInsertRunsItsDeleteOnTheServer()
		{
			LogReaderSQL reader = SampleLog.Reader;
			using (StandIn server = new StandIn())
			using (UndoRedoWizard wizard = new UndoRedoWizard())
			{
				// as the DML mode hands over its checked rows
				wizard.Properties.LogReader = reader;
				wizard.Properties.SetRecords(new LogRecord[] { reader.Records[reader.Commands[3].RecordIndex] });
				wizard.Show();
				next(wizard, "DirectionStep");
				Ui.Find<RadioButton>(wizard, "radioUndo").Checked = true;
				next(wizard, "CheckScriptStep");
				next(wizard, "ActionStep");
				Assert.True(Ui.Find<RadioButton>(wizard, "m_chkRun").Checked);
				next(wizard, "ConnectionStep");
				Ui.Find<ComboBox>(wizard, "m_ServerName").Text = server.Server;
				Ui.Find<RadioButton>(wizard, "m_checkSql").Checked = true;
				Ui.Find<TextBox>(wizard, "m_login").Text = "sa";
				Ui.Find<TextBox>(wizard, "m_password").Text = "x";
				Ui.Find<ComboBox>(wizard, "m_dbList").Text = StandIn.Database;
				next(wizard, "FinishStep");
				Assert.Contains("DELETE FROM [dbo].[Dinners] WHERE  [DinnerID] = 4", server.Journal);
			}
		}

		[Fact]
		public void UndoWithNoRowCheckedOpensNoWizard()
		{
			using (Form form = MainWindow.ShowLog())
			{
				Type shown = MainWindow.CloseModal(form, () => MainWindow.Container(form).ExecuteAction(ActionCode.UndoRedo));
				Assert.NotEqual(typeof(UndoRedoWizard), shown);
			}
		}

		/// <summary>
		/// Presses Next once the button is enabled and waits for the named step to show.
		/// </summary>
		private static void next(Form wizard, string step)
		{
			Button button = Ui.Find<Button>(wizard, "btnNext");
			Ui.WaitFor(() => button.Enabled);
			button.PerformClick();
			Ui.WaitFor(() => Ui.Find<Control>(wizard, step).Visible, 60000);
		}
	}
}
