using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	public class UndoRedoWizardTests
	{
		[Fact]
		public void UndoOfAnUpdateAndAnInsertChangesTheRowsOnTheServer()
		{
			using (StandIn server = new StandIn())
			using (UndoRedoWizard wizard = undoOf(1, 3))
			{
				// the dinners as the log left them: dinner 1 with its new description, dinner 4 inserted
				server.Select("CREATE TABLE [dbo].[Dinners] ([DinnerID] int, [Title] nvarchar(50), [EventDate] datetime, [Description] nvarchar(256), " +
					"[HostedBy] nvarchar(20), [ContactPhone] nvarchar(20), [Address] nvarchar(50), [Country] nvarchar(30), [Latitude] float, [Longitude] float) " +
					"INSERT INTO [dbo].[Dinners] ([DinnerID], [Description]) VALUES (1, N'New Description'), (4, N'Description of Anoter Dinner')");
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
				DataRowCollection rows = server.Select("SELECT [DinnerID], [Description] FROM [dbo].[Dinners]").Rows;
				Assert.Equal(1, rows.Count);
				Assert.Equal("Talak about MVC", rows[0]["Description"]);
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
			using (UndoRedoWizard wizard = undoOf(3))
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
		public void InTheHostExampleTheScriptOfTheCheckedRowsIsHandedToTheHost()
		{
			string shown = null;
			Modal.When(delegate(Form form) { return form.Text.StartsWith("Host: "); }, delegate(Form host)
			{
				try
				{
					MainContainerControlPlugin container = Ui.Find<MainContainerControlPlugin>(host);
					container.ResetData(SampleLog.Load(), ResetDataReason.Open);
					container.SetMode("LogDML");
					Ui.Pump();
					((GridView)Ui.Find<GridControl>(Ui.Find<ModeLogDMLControl>(container), "m_grid").MainView).FocusedRowHandle = 3;
					container.ExecuteAction(ActionCode.Check);
					Modal.When(delegate(UndoRedoWizard wizard)
					{
						undo(wizard);
						next(wizard, "ActionStep");
						Assert.True(Ui.Find<RadioButton>(wizard, "m_chkPlugin").Checked);
						next(wizard, "FinishStep");
						Ui.Find<Button>(wizard, "btnOk").PerformClick();
					});
					// The host shows the script it is handed in a message box.
					Modal.When(Modal.IsMessageBox, delegate(Form box) { shown = Modal.CloseMessageBox(box); });
					container.ExecuteAction(ActionCode.UndoRedo);
					Ui.WaitFor(() => shown != null);
				}
				finally
				{
					host.Close();
				}
			});
			try
			{
				Type.GetType("Quest.LogReader.SqlServer.Examples.HostExample, HostExample")
					.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
			}
			finally
			{
				Settings.IsPlugin = false;
			}
			Modal.Check();
			Assert.Contains("DELETE FROM [dbo].[Dinners] WHERE  [DinnerID] = 4", shown);
		}

		/// <summary>
		/// The wizard shown for the sample log's commands (3: the insert of dinner 4), as the DML mode
		/// hands over its checked rows, at the script of their undo.
		/// </summary>
		private static UndoRedoWizard undoOf(params long[] commands)
		{
			LogReaderSQL reader = SampleLog.Reader;
			UndoRedoWizard wizard = new UndoRedoWizard();
			wizard.Properties.LogReader = reader;
			wizard.Properties.SetRecords(Array.ConvertAll(commands, c => reader.Records[reader.Commands[c].RecordIndex]));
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
