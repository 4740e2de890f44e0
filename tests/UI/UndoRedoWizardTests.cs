using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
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
			using (StandIn server = new StandIn())
			using (UndoRedoWizard wizard = undoOfInsert())
			{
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
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				Type shown = Modal.CloseFirst(() => window.Container.ExecuteAction(ActionCode.UndoRedo));
				Assert.NotEqual(typeof(UndoRedoWizard), shown);
			}
		}

		[Fact]
		public void ScriptIsSavedAndWrittenForTheQueryEditor()
		{
			using (UndoRedoWizard wizard = undoOfInsert())
			{
				string saved = Path.Combine(Path.GetDirectoryName(SampleData.GetFile("sample2008.mdf")), "undo.sql");
				Modal.ChooseFile(saved);
				Ui.Find<Button>(wizard, "btnSaveScript").PerformClick();
				Ui.WaitFor(() => Modal.Done);
				Modal.Check();
				Assert.Contains("DELETE FROM [dbo].[Dinners] WHERE  [DinnerID] = 4", File.ReadAllText(saved));

				// The script is written to the file handed to Query Analyzer (isqlw.exe): where it is
				// not found, the error is shown and the wizard stays at its action step.
				next(wizard, "ActionStep");
				Ui.Find<RadioButton>(wizard, "m_chkOpen").Checked = true;
				string message, path = Environment.GetEnvironmentVariable("PATH");
				Environment.SetEnvironmentVariable("PATH", String.Empty);
				try
				{
					message = openInEditor(wizard);
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", path);
				}
				Assert.NotNull(message);
				Assert.True(Ui.Find<Control>(wizard, "ActionStep").Visible);

				// The stand-in on PATH is started on that file, with no server or database for a log read from files.
				Assert.Null(openInEditor(wizard));
				Assert.Contains("DELETE FROM [dbo].[Dinners] WHERE  [DinnerID] = 4", File.ReadAllText(wizard.Properties.TempFileName));
				string[] args = null;
				Process editor = null;
				Ui.WaitFor(() => (editor = startedOn(wizard.Properties.TempFileName, out args)) != null);
				editor.Kill();
				Assert.Equal("-f", args[args.Length - 3]);
				Assert.DoesNotContain("-d", args);
			}
		}

		[Fact]
		public void InAHostTheScriptOfTheCheckedRowsIsHandedToTheHost()
		{
			Settings.IsPlugin = true;
			try
			{
				using (MainWindow window = MainWindow.WithSampleLog())
				{
					string script = null;
					window.Container.ShowGeneratedSql += delegate(object sender, ShowGeneratedSqlEventArgs e) { script = e.Script; };
					((GridView)Ui.Find<GridControl>(window.Mode, "m_grid").MainView).FocusedRowHandle = 3;
					window.Container.ExecuteAction(ActionCode.Check);
					Modal.When(delegate(UndoRedoWizard wizard)
					{
						undo(wizard);
						next(wizard, "ActionStep");
						Assert.True(Ui.Find<RadioButton>(wizard, "m_chkPlugin").Checked);
						next(wizard, "FinishStep");
						Ui.Find<Button>(wizard, "btnOk").PerformClick();
					});
					window.Container.ExecuteAction(ActionCode.UndoRedo);
					Ui.WaitFor(() => Modal.Done);
					Modal.Check();
					Assert.Contains("DELETE FROM [dbo].[Dinners] WHERE  [DinnerID] = 4", script);
				}
			}
			finally
			{
				Settings.IsPlugin = false;
			}
		}

		/// <summary>
		/// The wizard shown for the insert of dinner 4, as the DML mode hands over its checked rows,
		/// at the script of its undo.
		/// </summary>
		private static UndoRedoWizard undoOfInsert()
		{
			LogReaderSQL reader = SampleLog.Reader;
			UndoRedoWizard wizard = new UndoRedoWizard();
			wizard.Properties.LogReader = reader;
			wizard.Properties.SetRecords(new LogRecord[] { reader.Records[reader.Commands[3].RecordIndex] });
			wizard.Show();
			undo(wizard);
			return wizard;
		}

		/// <summary>
		/// Presses Next on the action step; gives the error shown, or null once the wizard is at its end.
		/// </summary>
		private static string openInEditor(UndoRedoWizard wizard)
		{
			string message = null;
			Modal.When(form => Modal.IsMessageBox(form) || Ui.Find<Control>(wizard, "FinishStep").Visible,
				delegate(Form form) { if (Modal.IsMessageBox(form)) message = Modal.CloseMessageBox(form); });
			Ui.Find<Button>(wizard, "btnNext").PerformClick();
			Ui.WaitFor(() => Modal.Done);
			return message;
		}

		/// <summary>
		/// The process whose command line ends with the file, and that command line's arguments.
		/// </summary>
		private static Process startedOn(string file, out string[] args)
		{
			foreach (Process process in Process.GetProcesses())
			{
				try
				{
					args = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
				}
				catch (IOException)
				{
					continue;
				}
				if (args.Length > 2 && args[args.Length - 2] == file)
					return process;
			}
			args = null;
			return null;
		}

		private static void undo(UndoRedoWizard wizard)
		{
			next(wizard, "DirectionStep");
			Ui.Find<RadioButton>(wizard, "radioUndo").Checked = true;
			next(wizard, "CheckScriptStep");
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
