using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.Wrappers;

namespace Quest.LogReader.SqlServer
{
	/// <summary>
	/// The program's start: a main window with the enterprise container (server tree, tasks pages and modes) and its toolbar.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			ConfigWrapper config = new ConfigWrapper(null);
			List<ServerWrapper> stored = new List<ServerWrapper>();
			if (File.Exists(Settings.ConfigFileName))
				config.EnumServers(delegate(object data)
				{
					stored.Add((ServerWrapper)data);
					Settings.RegisteredServers.Add(((ServerWrapper)data).Connect);
					return true;
				});

			Form form = new Form();
			form.Size = new Size(1024, 768);
			MainContainerControlEnterprise container = new MainContainerControlEnterprise();
			container.Dock = DockStyle.Fill;
			container.ShowFavorites = true;
			form.Controls.Add(container);
			BarManager manager = new BarManager(new System.ComponentModel.Container());
			manager.Form = form;
			Bar bar = new Bar(manager, "Tools");
			container.InitializeToolbar(bar);
			bar.ItemLinks.Add(container.GetToolbarRefresh(), true);
			bar.ItemLinks.Add(container.GetToolbarOptions());
			BarButtonItem closeLog = new BarButtonItem();
			closeLog.Caption = "Close log";
			closeLog.ItemClick += delegate { container.ExecuteAction(ActionCode.CloseLog); };
			bar.ItemLinks.Add(closeLog, true);
			BarButtonItem about = new BarButtonItem();
			about.Caption = Settings.GetString("Title_About");
			about.ItemClick += delegate { container.ExecuteAction(ActionCode.ShowAbout); };
			bar.ItemLinks.Add(about);

			EventHandler caption = delegate
			{
				form.Text = container.LogReader == null ? Settings.AppName
					: Settings.AppName + " - " + container.Server + "." + container.Database;
				closeLog.Enabled = container.ValidateAction(ActionCode.CloseLog);
			};
			container.ModeChanged += caption;
			container.ProjectChanged += caption;
			caption(null, null);
			form.Load += delegate { container.LoadVision(); };
			form.FormClosed += delegate
			{
				// With no configuration file at the start, the one the server tree wrote since is read now,
				// so that its servers are not registered twice.
				if (stored.Count == 0 && File.Exists(Settings.ConfigFileName))
					config.EnumServers(delegate(object data) { stored.Add((ServerWrapper)data); return true; });
				foreach (ServerWrapper server in stored)
					if (!Settings.RegisteredServers.Contains(server.Connect))
						config.UnregisterServer(server);
				foreach (ConnectParams connect in Settings.RegisteredServers)
					if (!stored.Exists(delegate(ServerWrapper server) { return server.Connect.Equals(connect); }))
						config.RegisterServer(new ServerWrapper(connect, string.Empty));
				config.Save();
				// Last, so the tree's servers and groups are what the configuration file keeps.
				container.SaveVision();
				container.Dispose();
			};
			Application.Run(form);
		}
	}
}
