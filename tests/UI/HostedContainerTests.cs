/*
 * Puts a plugin container in a bare form, hands it a connection to the StandIn's database and runs
 * the Read log action. A Modal handler walks the wizard, and a second handler, registered partway,
 * answers the agent-install question that the third Next raises. The asserts show the reader used
 * the host's server and read all of its records.
 */
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	// A hosted container's read-log wizard starts from the connection its host hands it.
	public class HostedContainerTests
	{
		[Fact]
		public void HostedContainerReadsTheLogWithTheHostsConnection()
		{
			using (StandIn server = new StandIn())
			using (Form host = new Form())
			{
				MainContainerControlPlugin container = new MainContainerControlPlugin();
				container.Dock = DockStyle.Fill;
				container.SetConnection(server.Connect(StandIn.Database));
				host.Controls.Add(container);
				host.Show();
				Modal.When(delegate(LoadLogWizard wizard)
				{
					// Welcome, source (online), then the connection step as the host's connection fills it.
					ReadLogTests.Press(wizard, "btnNext");
					ReadLogTests.Press(wizard, "btnNext");
					// Ignore answers the agent question so the wizard can move on to its next
					// step.
					Modal.When(delegate(AgentInstallQuery query) { query.DialogResult = DialogResult.Ignore; });
					ReadLogTests.Press(wizard, "btnNext");
					ReadLogTests.Press(wizard, "btnNext");
					ReadLogTests.Finish(wizard);
				});
				container.ExecuteAction(ActionCode.ReadLog);
				// Up to two minutes are allowed, since the whole load runs inside the wizard's
				// modal loop.
				Ui.WaitFor(() => Modal.Done, 120000);
				Modal.Check();
				Assert.Equal(server.Server, container.LogReader.ConnectParams.Server);
				Assert.Equal(2282, container.LogReader.Records.Count);
			}
		}
	}
}
