using System.Linq;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	// Job 23: help for the shown mode goes to a host that takes it, else to the help file, whose absence is told in a message box.
	public class HelpTests
	{
		[Fact]
		public void HelpGoesToTheHostOrTellsOfAMissingHelpFile()
		{
			string page = null;
			Settings.HelpRequestEventHandler host = delegate(object sender, Settings.HelpRequestEventArgs e) { page = e.HelpPage; e.Handled = true; };
			using (MainContainerControlPlugin container = new MainContainerControlPlugin())
			{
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
			Timer closer = new Timer();
			closer.Interval = 100;
			closer.Tick += delegate
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(delegate(Form f) { return f.GetType().Name.Contains("MessageBox"); });
				if (box != null)
				{
					told = box.Text;
					box.Close();
				}
			};
			closer.Start();
			Settings.ShowHelp("Log_Reader_Options.htm");
			closer.Stop();
			Assert.NotNull(told);
		}
	}
}
