/*
 * Drives the read-log wizard through the main window's Read log button, answering its steps, file
 * dialogs and message boxes from Modal handlers that run inside each modal loop. A test registers
 * its handler, presses the control that opens the dialog, waits for Modal.Done and calls
 * Modal.Check, so a failure inside a dialog fails the test. ChooseSource passes the welcome page
 * and picks a source by its localized title. chooseFiles picks the primary file and points the
 * grid's single file row at the log file. Finish waits for the load, then presses OK.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	/// <summary>
	/// Reading a log from the toolbar's Read log button through the read-log wizard: from detached
	/// database files and from a backup, then refreshing and closing it.
	/// </summary>
	public class ReadLogTests
	{
		[Fact]
		public void DatabaseFilesAreReadAndOpenOnRowChanges()
		{
			using (MainWindow window = new MainWindow())
			{
				ReadFiles(window, SampleData.GetFile("sample2008.mdf"), SampleData.GetFile("sample2008_log.ldf"));
				LogReaderSQL reader = window.Container.LogReader;
				// Detached files load in Offline mode; the counts are the fixed contents of the
				// sample2008 log, expected again after a refresh below.
				Assert.Equal(LogLoadMode.Offline, reader.LoadParameters.LoadMode);
				Assert.Equal(2282, reader.Records.Count);
				Assert.Equal(129, reader.Transactions.Count);
				// A finished load leaves the container in its DML/DDL mode.
				Assert.Equal("LogDML", window.Container.RealMode.ModeName);
			}
		}

		[Fact]
		public void RowChangesOfASqlServer2005LogShowWithTheirValues()
		{
			using (MainWindow window = new MainWindow())
			{
				ReadFiles(window, SampleData.GetFile("sample2005.mdf"), SampleData.GetFile("sample2005_log.ldf"));
				Control mode = window.Mode;
				// The main grid of that mode lists 31 row changes for the 2005 sample.
				Assert.Equal(31, ((GridView)Ui.Find<GridControl>(mode, "m_grid").MainView).DataRowCount);
				// The first is an insert into dbo.RSVP.
				GridControl data = Ui.Find<GridControl>(Ui.Find<Control>(mode, "m_ctrlData"), "m_grid");
				// The detail grid is filled later than the main grid, so its source is waited for
				// rather than read at once.
				Ui.WaitFor(delegate { return data.DataSource != null; });
				// Each detail row names a column with its new value; reading AttendeeName's value
				// shows that values were decoded.
				Assert.Equal("scottgu", ((DataTable)data.DataSource).Select("name = 'AttendeeName'")[0]["new_value"].ToString());
			}
		}

		[Fact]
		public void BackupIsReadWithTheLogItHolds()
		{
			using (MainWindow window = new MainWindow())
			{
				window.ReadLog(delegate(LoadLogWizard wizard)
				{
					ChooseSource(wizard, "Wizard_LoadLog_BackupTitle");
					// Typed straight into the box, so no file dialog needs answering.
					Ui.Find<ButtonEdit>(wizard, "m_boxFullBackup").Text = SampleData.GetFile("sample2008r2_dbareports.bak");
					// The first Next leads to the log backups step, and the second starts the load
					// that Finish waits for.
					Press(wizard, "btnNext");
					Press(wizard, "btnNext");
					Finish(wizard);
				});
				LogReaderSQL reader = window.Container.LogReader;
				Assert.Equal(LogLoadMode.Backup, reader.LoadParameters.LoadMode);
				Assert.Equal("dbareports", reader.Database);
				// Only the log held in the backup is read, giving 95 records.
				Assert.Equal(95, reader.Records.Count);
			}
		}

		[Fact]
		public void RefreshReloadsInTheSameModeAndCloseEmptiesTheWindow()
		{
			using (MainWindow window = new MainWindow())
			{
				ReadFiles(window, SampleData.GetFile("sample2008.mdf"), SampleData.GetFile("sample2008_log.ldf"));
				LogReaderSQL first = window.Container.LogReader;
				// A mode other than the one a load opens, so the assert after the refresh shows
				// that the mode is kept.
				window.Container.SetMode("LogFull");
				// The refresh starts loading at once; its wizard only shows the load and its end.
				Modal.When(delegate(LoadLogWizard wizard) { Finish(wizard); });
				window.Click(window.Container.GetToolbarRefresh());
				Ui.WaitFor(delegate { return Modal.Done; });
				Modal.Check();
				// A refresh builds a new reader with the same record count, rather than keeping
				// the old one.
				Assert.NotSame(first, window.Container.LogReader);
				Assert.Equal(2282, window.Container.LogReader.Records.Count);
				Assert.Equal("LogFull", window.Container.RealMode.ModeName);

				window.Container.ExecuteAction(ActionCode.CloseLog);
				// The reader is waited for before checking that Refresh is refused with no log
				// open.
				Ui.WaitFor(delegate { return window.Container.LogReader == null; });
				Assert.False(window.Container.ValidateAction(ActionCode.RefreshLog));
			}
		}

		[Fact]
		public void FailedRefreshSaysWhyAndKeepsTheLoadedLog()
		{
			// A private copy under a unique name, so that deleting the log file leaves the shared
			// samples alone.
			string folder = Path.Combine(Path.GetTempPath(), "ReadLogTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string mdf = Path.Combine(folder, "a.mdf");
				string ldf = Path.Combine(folder, "a_log.ldf");
				File.Copy(SampleData.GetFile("sample2008.mdf"), mdf);
				File.Copy(SampleData.GetFile("sample2008_log.ldf"), ldf);
				using (MainWindow window = new MainWindow())
				{
					ReadFiles(window, mdf, ldf);
					LogReaderSQL loaded = window.Container.LogReader;
					// With the log file gone, the refresh must fail on it.
					File.Delete(ldf);
					string message = null;
					Modal.When(Modal.IsMessageBox, delegate(Form box) { message = Modal.CloseMessageBox(box); });
					window.Click(window.Container.GetToolbarRefresh());
					// Besides the handler having run, this waits until only the main window is
					// open, so the refresh wizard has closed too.
					Ui.WaitFor(delegate { return Modal.Done && Application.OpenForms.Count == 1; });
					Modal.Check();
					Assert.Contains("a_log.ldf", message);
					// The failed refresh keeps the very same reader instance.
					Assert.Same(loaded, window.Container.LogReader);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void FilesStepRefusesFilesOfTheWrongKind()
		{
			string mdf = SampleData.GetFile("sample2008.mdf");
			string ldf = SampleData.GetFile("sample2008_log.ldf");
			using (MainWindow window = new MainWindow())
			{
				window.ReadLog(delegate(LoadLogWizard wizard)
				{
					ChooseSource(wizard, "Wizard_LoadLog_OfflineTitle");
					InitOfflineStep step = Ui.Find<InitOfflineStep>(wizard, "InitOfflineStep");
					ButtonEdit primary = Ui.Find<ButtonEdit>(step, "m_boxFullDetach");
					// A log file is no primary file: nothing is taken and Next stays off.
					string message = ChooseFileExpectingError(primary, ldf);
					// Compared with the resource format filled with the file name, so the check
					// follows the resources.
					Assert.Equal(Settings.GetString("Error_FileNotPrimary", ldf), message);
					Assert.False(Ui.Find<Button>(wizard, "btnNext").Enabled);

					// The file dialog handler is registered before the click that opens the
					// dialog.
					Modal.ChooseFile(mdf);
					primary.PerformClick(primary.Properties.Buttons[0]);
					DataTable files = (DataTable)Ui.Find<GridControl>(step, "m_grid").DataSource;
					// The grid's first row is the log file that the primary file lists.
					Assert.Equal("LOG", files.Rows[0]["Type"]);
					// The data file given for the log is refused when leaving the step.
					files.Rows[0]["FileName"] = mdf;
					message = PressExpectingError(wizard, "btnNext");
					Assert.Equal(Settings.GetString("Error_FileNotLog", mdf), message);
					Assert.True(step.Visible);
					// Cancel clears the exit question so the wizard closes at once.
					Modal.Cancel(wizard);
				});
				// A cancelled wizard leaves the container with no log.
				Assert.Null(window.Container.LogReader);
			}
		}

		[Fact]
		public void LogBackupsOfAnotherPrimaryFileAreDroppedWhenItIsChangedBeforeGoingBack()
		{
			using (MainWindow window = new MainWindow())
			{
				window.ReadLog(delegate(LoadLogWizard wizard)
				{
					ChooseSource(wizard, "Wizard_LoadLog_OfflineTitle");
					chooseFiles(wizard, SampleData.GetFile("sample2008.mdf"), SampleData.GetFile("sample2008_log.ldf"));
					assertBackupsDroppedWithAnotherSource(wizard, delegate
					{
						chooseFiles(wizard, SampleData.GetFile("sample2005.mdf"), SampleData.GetFile("sample2005_log.ldf"));
					});
				});
			}
		}

		[Fact]
		public void LogBackupsOfAnotherDatabaseAreDroppedWhenItIsChangedBeforeGoingBack()
		{
			using (StandIn server = new StandIn())
			using (MainWindow window = new MainWindow())
			{
				Server.OnlineLoadTests.AddAgent(server);
				window.ReadLog(delegate(LoadLogWizard wizard)
				{
					ChooseSource(wizard, "Wizard_LoadLog_OnlineTitle");
					Ui.Find<ComboBox>(wizard, "m_ServerName").Text = server.Server;
					Ui.Find<RadioButton>(wizard, "m_checkSql").Checked = true;
					Ui.Find<TextBox>(wizard, "m_login").Text = "sa";
					Ui.Find<TextBox>(wizard, "m_password").Text = "x";
					ComboBox database = Ui.Find<ComboBox>(wizard, "m_dbList");
					database.Text = StandIn.Database;
					// Changing only the database name counts as another source, just as another
					// primary file does.
					assertBackupsDroppedWithAnotherSource(wizard, delegate { database.Text = "master"; });
				});
			}
		}

		/// <summary>
		/// From the source's init step: a log backup is listed, then the source is changed on the way back
		/// to the source step, and the backups step reached again lists none.
		/// </summary>
		private static void assertBackupsDroppedWithAnotherSource(LoadLogWizard wizard, Action changeSource)
		{
			// Moves from the init step to the log backups step.
			Press(wizard, "btnNext");
			AddBackupsStep step = Ui.Find<AddBackupsStep>(wizard, "AddBackupsStep");
			DataTable backups = (DataTable)Ui.Find<GridControl>(step, "m_grid").DataSource;
			// A backup row is added straight to the grid's table, with no file dialog.
			backups.Rows.Add(SampleData.GetFile("sample2008r2_dbareports.bak"));
			// Goes back to the init step, changes the source there, then goes back to the source
			// step; the two Nexts return to the backups step.
			Press(wizard, "btnBack");
			changeSource();
			Press(wizard, "btnBack");
			Press(wizard, "btnNext");
			Press(wizard, "btnNext");
			Assert.True(step.Visible);
			// The table captured before is checked, so it must be emptied in place, not replaced.
			Assert.Equal(0, backups.Rows.Count);
			Modal.Cancel(wizard);
		}

		[Fact]
		public void CancelAskedWhileTheLoadWaitsOnItsOwnQuestionIsAnsweredWithIt()
		{
			using (Form owner = new Form())
			{
				owner.Show();
				CallbackHandler callback = new CallbackHandler(owner, null);
				// The question is asked from a worker thread, as a load would ask it, and blocks
				// that thread until it is answered.
				Thread load = new Thread(delegate() { callback.QueryContinue("Warning", true, "Go on?"); });
				load.IsBackground = true;
				load.Start();
				// The load waits until the window has asked its question.
				while ((load.ThreadState & ThreadState.WaitSleepJoin) == 0)
					Thread.Sleep(10);
				// Two handlers: one for the load's pending question and one for the cancel
				// confirmation; each takes only a box with no answer yet, so they never answer the
				// same box.
				for (int i = 0; i < 2; i++)
					Modal.When(delegate(Form form) { return Modal.IsMessageBox(form) && form.DialogResult == DialogResult.None; },
						delegate(Form box) { box.DialogResult = DialogResult.Yes; });
				// A hang in the cancel is ended after a while, so that the test fails instead.
				Thread ui = Thread.CurrentThread;
				// After ten seconds the timer interrupts the UI thread, so a blocked QueryCancel
				// ends in a ThreadInterruptedException; disposing the timer stops it once the
				// cancel returns.
				using (new System.Threading.Timer(delegate { ui.Interrupt(); }, null, 10000, Timeout.Infinite))
					callback.QueryCancel("Cancel?");
				// The load thread must have returned from its question within ten seconds.
				Assert.True(load.Join(10000));
				Assert.True(Modal.Done);
				// Answering Yes to the cancel leaves the callback canceled.
				Assert.True(callback.IsCanceled);
			}
		}

		[Fact]
		public void BackupStepRefusesOtherFilesAndAFailedLoadGoesBack()
		{
			// GetTempFileName creates the file, which the copy below overwrites.
			string broken = Path.GetTempFileName();
			try
			{
				// The start of the sample backup: a backup by its header, cut short of its data.
				using (FileStream source = File.OpenRead(SampleData.GetFile("sample2008r2_dbareports.bak")))
				using (FileStream target = File.Create(broken))
				{
					byte[] head = new byte[65536];
					source.Read(head, 0, head.Length);
					target.Write(head, 0, head.Length);
				}
				using (MainWindow window = new MainWindow())
				{
					window.ReadLog(delegate(LoadLogWizard wizard)
					{
						ChooseSource(wizard, "Wizard_LoadLog_BackupTitle");
						ButtonEdit full = Ui.Find<ButtonEdit>(wizard, "m_boxFullBackup");
						string mdf = SampleData.GetFile("sample2008.mdf");
						full.Text = mdf;
						// A data file in the full backup box is refused before the step is left,
						// and the step stays shown.
						Assert.Equal(Settings.GetString("Error_FileNotBackup", mdf), PressExpectingError(wizard, "btnNext"));
						Assert.True(Ui.Find<InitBackupStep>(wizard, "InitBackupStep").Visible);

						full.Text = broken;
						// The header check passes, so the file is taken as a backup.
						Press(wizard, "btnNext");
						string message = null;
						// Registered before the Next that starts the load, whose failure shows the
						// message box.
						Modal.When(Modal.IsMessageBox, delegate(Form box) { message = Modal.CloseMessageBox(box); });
						Press(wizard, "btnNext");
						AddBackupsStep backups = Ui.Find<AddBackupsStep>(wizard, "AddBackupsStep");
						// After the failure the wizard goes back to the backups step, so the test
						// waits for that step to show.
						Ui.WaitFor(delegate { return backups.Visible; });
						Assert.NotNull(message);
						// WizardResult stays false, since no load completed.
						Assert.False(wizard.WizardResult);
						Modal.Cancel(wizard);
					});
					Assert.Null(window.Container.LogReader);
				}
			}
			finally
			{
				File.Delete(broken);
			}
		}

		/// <summary>
		/// Reads the log of the primary file and the log file through the wizard.
		/// </summary>
		internal static void ReadFiles(MainWindow window, string primaryFile, string logFile)
		{
			window.ReadLog(delegate(LoadLogWizard wizard)
			{
				ChooseSource(wizard, "Wizard_LoadLog_OfflineTitle");
				chooseFiles(wizard, primaryFile, logFile);
				Press(wizard, "btnNext");
				Press(wizard, "btnNext");
				Finish(wizard);
			});
		}

		private static void chooseFiles(LoadLogWizard wizard, string primaryFile, string logFile)
		{
			InitOfflineStep step = Ui.Find<InitOfflineStep>(wizard, "InitOfflineStep");
			ButtonEdit primary = Ui.Find<ButtonEdit>(step, "m_boxFullDetach");
			Modal.ChooseFile(primaryFile);
			// The box's first button opens the file dialog that ChooseFile answers.
			primary.PerformClick(primary.Properties.Buttons[0]);
			// The log file is found where it was when the database was detached; the user
			// gives its place here.
			GridControl grid = Ui.Find<GridControl>(step, "m_grid");
			// The sample primary file lists exactly one log file.
			Assert.Equal(1, ((GridView)grid.MainView).DataRowCount);
			((DataTable)grid.DataSource).Rows[0]["FileName"] = logFile;
		}

		/// <summary>
		/// From the welcome page to the init step of the source with that title.
		/// </summary>
		private static void ChooseSource(LoadLogWizard wizard, string titleName)
		{
			// Leaves the welcome page for the source step.
			Press(wizard, "btnNext");
			string title = Settings.GetString(titleName);
			foreach (Control control in Ui.Find<Control>(wizard, "SourceStep").Controls)
			{
				// The radio button is matched by its localized text, so the helper follows the
				// resources.
				if (control is RadioButton && control.Text == title)
					((RadioButton)control).PerformClick();
			}
			Press(wizard, "btnNext");
		}

		internal static void Press(Form wizard, string button)
		{
			Ui.Find<Button>(wizard, button).PerformClick();
			Ui.Pump();
		}

		/// <summary>
		/// Waits for the load to end and presses Finish.
		/// </summary>
		internal static void Finish(LoadLogWizard wizard)
		{
			// WizardResult turns true when the load ends; up to two minutes are allowed.
			Ui.WaitFor(delegate { return wizard.WizardResult; }, 120000);
			Press(wizard, "btnOk");
		}

		private static string PressExpectingError(Form wizard, string button)
		{
			string message = null;
			// Registered before the press, so the handler is waiting when the box opens modally; a
			// null message means no box appeared.
			Modal.When(Modal.IsMessageBox, delegate(Form box) { message = Modal.CloseMessageBox(box); });
			Press(wizard, button);
			Assert.NotNull(message);
			return message;
		}

		private static string ChooseFileExpectingError(ButtonEdit box, string file)
		{
			string message = null;
			// The file dialog opens first, then the message box once the chosen file has been
			// checked, so both handlers are queued before the click.
			Modal.ChooseFile(file);
			Modal.When(Modal.IsMessageBox, delegate(Form form) { message = Modal.CloseMessageBox(form); });
			box.PerformClick(box.Properties.Buttons[0]);
			// The message box may close after the click returns, so its text is waited for.
			Ui.WaitFor(delegate { return message != null; });
			return message;
		}
	}
}
