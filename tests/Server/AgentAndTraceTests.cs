/*
 * Drives InstallAgentForm against a StandIn server and tells whether the agent is installed by
 * looking up xp_qlr_version in master. The Tracer tests start a trace on a database and collect
 * the batch text of its RecordAppend events. Each test makes and disposes its own StandIn. In the
 * form tests the order of steps matters: the status check must enable Install before it is
 * clicked. Modal.When must also be given the credential prompt's answer before the click that
 * opens the prompt.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.Tests.UI;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.Server
{
	public class AgentAndTraceTests
	{
		/// <summary>
		/// OBJECT_ID returns NULL, read back as DBNull, when the procedure is absent; any other
		/// value means it is registered.
		/// </summary>
		private static bool agentRegistered(StandIn server)
		{
			using (SqlConnection c = new SqlConnection(server.Connect("master").GetConnectionString()))
			{
				c.Open();
				return !(new SqlCommand("SELECT OBJECT_ID('master..xp_qlr_version')", c).ExecuteScalar() is DBNull);
			}
		}

		[Fact]
		public void InstallAgentFormInstallsAndUninstallsTheAgent()
		{
			using (StandIn server = new StandIn())
			using (InstallAgentForm form = new InstallAgentForm(server.Connect("master")))
			{
				form.Show();
				Button install = Ui.Find<Button>(form, "btnInstall");
				// Install stays disabled until the status check has run.
				Assert.False(install.Enabled);
				Ui.Find<Button>(form, "buttonCheckStatus").PerformClick();
				// The check may finish after the click returns, so the test waits instead of
				// asserting at once.
				Ui.WaitFor(() => install.Enabled);

				// The server is this machine: the current Windows account is offered.
				Modal.When(delegate(RemoteCredentialForm prompt) { prompt.DialogResult = DialogResult.Ignore; });
				install.PerformClick();
				Ui.WaitFor(() => agentRegistered(server));
				// Once installed, the form shows the agent version and enables Repair.
				Assert.Equal("1.10", Ui.Find<Label>(form, "m_lblVersionText").Text);
				Assert.True(Ui.Find<Button>(form, "btnRepair").Enabled);

				// Uninstalling asks for no account.
				install.PerformClick();
				Ui.WaitFor(() => !agentRegistered(server));
			}
		}

		[Fact]
		public void InstallAskedForNoAccountDoesNothing()
		{
			using (StandIn server = new StandIn())
			using (InstallAgentForm form = new InstallAgentForm(server.Connect("master")))
			{
				form.Show();
				Button install = Ui.Find<Button>(form, "btnInstall");
				Ui.Find<Button>(form, "buttonCheckStatus").PerformClick();
				Ui.WaitFor(() => install.Enabled);
				// Cancel on the credential prompt means no account is given.
				Modal.When(delegate(RemoteCredentialForm prompt) { prompt.DialogResult = DialogResult.Cancel; });
				install.PerformClick();
				// The prompt was answered, and the form still offers to install.
				Ui.WaitFor(() => Modal.Done);
				// The button still carries the install text from Settings, so the form did not
				// move to its uninstall state.
				Assert.Equal(Settings.GetString("Button_Install"), install.Text);
				Assert.False(agentRegistered(server));
			}
		}

		[Fact]
		public void AFailedInstallWithAnAccountLeavesNoInstallerOnTheServer()
		{
			// The folder path is kept so its files subfolder can be listed after the failed
			// install.
			string folder = StandIn.CopyOfSample("failed install");
			using (StandIn server = new StandIn(folder))
			using (InstallAgentForm form = new InstallAgentForm(server.Connect("master")))
			{
				form.Show();
				Button install = Ui.Find<Button>(form, "btnInstall");
				Ui.Find<Button>(form, "buttonCheckStatus").PerformClick();
				Ui.WaitFor(() => install.Enabled);
				// The installer that the account's password is written into can't run on the stand-in.
				Modal.When(delegate(RemoteCredentialForm prompt)
				{
					((TextBox)Ui.Field(prompt, "m_boxUser")).Text = @"SERVER\admin";
					((TextBox)Ui.Field(prompt, "m_boxPassword")).Text = "secret";
					prompt.DialogResult = DialogResult.OK;
				});
				string error = null;
				// The error box is closed as it opens and its text captured; error stays null
				// until then, which the wait below relies on.
				Modal.When(Modal.IsMessageBox, delegate(Form box) { error = Modal.CloseMessageBox(box); });
				install.PerformClick();
				Ui.WaitFor(() => error != null);
				Assert.Contains("xp_Install.exe", error);
				// No file of any kind may remain anywhere under the files subfolder.
				Assert.Empty(Directory.GetFiles(Path.Combine(folder, "files"), "*", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void TracerReportsTheBatchesOfOtherSessions()
		{
			using (StandIn server = new StandIn())
			{
				Tracer tracer = new Tracer();
				List<string> seen = new List<string>();
				// The handler may run on another thread, so seen is locked both here and where the
				// wait reads it.
				tracer.RecordAppend += delegate(object sender, TracerEventArgs e) { lock (seen) seen.Add(e.Record.TextData); };
				ConnectParams cp = server.Connect("sample2008");
				tracer.Initialize(cp);
				tracer.Start();
				Assert.True(tracer.Started);
				using (SqlConnection c = new SqlConnection(cp.GetConnectionString()))
				{
					c.Open();
					// A batch from a separate connection is what the tracer must report.
					new SqlCommand("SELECT DB_ID(N'sample2008')", c).ExecuteScalar();
				}
				Ui.WaitFor(() => { lock (seen) return seen.Exists(t => t.Contains("DB_ID(N'sample2008')")); });
				// Stop must clear Started before UnInitialize is called.
				tracer.Stop();
				Assert.False(tracer.Started);
				tracer.UnInitialize();
			}
		}

		[Fact]
		public void TracerNeedsAnExistingDatabase()
		{
			using (StandIn server = new StandIn())
			{
				Tracer tracer = new Tracer();
				// Initialize on a missing database throws, and the message names that database.
				Exception ex = Assert.ThrowsAny<Exception>(() => tracer.Initialize(server.Connect("nosuchdb")));
				Assert.Contains("nosuchdb", ex.Message);
			}
		}
	}
}
