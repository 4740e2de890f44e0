/*
 * Checks two routes of help and the About window. A HelpRequested subscriber receives the shown
 * mode's page. Settings.ShowHelp otherwise ends in a message box that names the help file. Each
 * dialog is answered by a Modal handler registered before the call that opens it.
 */
using System.Linq;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	// Help for the shown mode goes to a host that takes it, else to the help file, whose absence is told in a message box;
	// ShowAbout, which a host issues, shows the About window.
	public class HelpTests
	{
		[Fact]
		public void HelpGoesToTheHostOrTellsOfAMissingHelpFile()
		{
			string page = null;
			Settings.HelpRequestEventHandler host = delegate(object sender, Settings.HelpRequestEventArgs e) { page = e.HelpPage; e.Handled = true; };
			using (MainContainerControlPlugin container = new MainContainerControlPlugin())
			{
				// HelpRequested is static, so the handler is removed in finally; left attached, it
				// would take the ShowHelp request below as well.
				Settings.HelpRequested += host;
				try
				{
					container.ShowHelp();
				}
				finally
				{
					Settings.HelpRequested -= host;
				}
				Assert.Equal(container.ModeHelpPage, page);
			}

			string told = null;
			// Registered first because the message box is modal: the timer handler runs inside its
			// loop, closes it and keeps its text.
			Modal.When(Modal.IsMessageBox, delegate(Form box) { told = Modal.CloseMessageBox(box); });
			Settings.ShowHelp("Log_Reader_Options.htm");
			// Rethrows any failure raised inside the handler.
			Modal.Check();
			Assert.Contains("QuestLogReader.chm", told);
		}

		[Fact]
		public void AboutShowsTheProgramsNameAndVersion()
		{
			using (MainWindow window = new MainWindow())
			{
				MainContainerControl container = window.Container;
				Assert.True(container.ValidateAction(ActionCode.ShowAbout));
				string shown = null;
				Modal.When(delegate(AboutDialog about)
				{
					// The texts are joined with a bar so that the name and the version can be
					// searched for in one string.
					shown = string.Join("|", about.Controls.Cast<Control>().Select(delegate(Control control) { return control.Text; }));
					Modal.Cancel(about);
				});
				container.ExecuteAction(ActionCode.ShowAbout);
				Ui.WaitFor(delegate { return Modal.Done; });
				Modal.Check();
				Assert.Contains(Settings.AppName, shown);
				// The expected text is the Info_Version format filled with the assembly's own
				// version.
				Assert.Contains(Settings.GetString("Info_Version", typeof(Settings).Assembly.GetName().Version), shown);
			}
		}
	}
}
