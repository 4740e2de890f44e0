using System;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;

namespace Quest.LogReader.SqlServer.Examples
{
	/// <summary>
	/// The host's part for the hosted container: a window, a connection handed in, and the generated SQL taken back.
	/// Arguments: [cd] server [login password] (Windows authentication without a login); cd hosts the disc edition's
	/// container, with the toolbar, instead of the plug-in's.
	/// </summary>
	internal static class HostExample
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			// A hosting program says so, so that the wizards offer to hand their SQL to the host.
			Settings.IsPlugin = true;
			bool disc = args.Length > 0 && args[0] == "cd";
			int first = disc ? 1 : 0;
			ConnectParams connect = new ConnectParams();
			connect.Server = args.Length > first ? args[first] : "(local)";
			connect.NTAuth = args.Length < first + 2;
			if (args.Length > first + 2)
			{
				connect.Login = args[first + 1];
				connect.Password = args[first + 2];
			}

			Form form = new Form();
			form.Text = "Host: " + connect.Server;
			form.Size = new System.Drawing.Size(1000, 700);
			MainContainerControl container;
			if (disc)
			{
				MainContainerControlForCD cd = new MainContainerControlForCD();
				cd.SetConnection(connect);
				container = cd;
			}
			else
			{
				MainContainerControlPlugin plugin = new MainContainerControlPlugin();
				plugin.SetConnection(connect);
				container = plugin;
			}
			container.Dock = DockStyle.Fill;
			container.ShowGeneratedSql += delegate(object sender, UI.Wizards.UndoRedoWizard.ShowGeneratedSqlEventArgs e)
			{
				MessageBox.Show(form, e.Script, "SQL for " + e.Connection.Server);
			};
			form.Controls.Add(container);
			if (disc)
			{
				// The disc edition's pages only describe the jobs; the container's toolbar runs them, as in the program's start.
				BarManager manager = new BarManager(new System.ComponentModel.Container());
				manager.Form = form;
				Bar bar = new Bar(manager, "Tools");
				container.InitializeToolbar(bar);
			}
			form.FormClosed += delegate { container.Dispose(); };
			Application.Run(form);
		}
	}
}
