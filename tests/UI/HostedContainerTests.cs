using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	// Job 25: the hosted containers take the connection their wizards start from from the host,
	// the disc edition falling back to the first registered server.
	public class HostedContainerTests
	{
		private class DiscHost : MainContainerControlForCD
		{
			public ConnectParams Connection { get { return getConnectParams(); } }
		}

		private class PluginHost : MainContainerControlPlugin
		{
			public ConnectParams Connection { get { return getConnectParams(); } }
		}

		[Fact]
		public void HostedContainersUseTheHostsConnection()
		{
			ConnectParams registered = new ConnectParams();
			registered.Server = "registered";
			ConnectParams host = new ConnectParams();
			host.Server = "127.0.0.1,14335";
			Settings.RegisteredServers.Insert(0, registered);
			try
			{
				using (DiscHost disc = new DiscHost())
				using (PluginHost plugin = new PluginHost())
				{
					Assert.Same(registered, disc.Connection);
					Assert.Null(plugin.Connection);
					disc.SetConnection(host);
					plugin.SetConnection(host);
					Assert.Same(host, disc.Connection);
					Assert.Same(host, plugin.Connection);
				}
			}
			finally
			{
				Settings.RegisteredServers.Remove(registered);
			}
		}
	}
}
