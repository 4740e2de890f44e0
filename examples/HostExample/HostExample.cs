using System;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;

namespace Quest.LogReader.SqlServer.Examples
{
	/// <summary>
	/// The host's part for the hosted container: a window, a connection handed in, and the generated SQL taken back.
	/// Arguments: server [login password] (Windows authentication without a login).
	/// </summary>
	internal static class HostExample
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			ConnectParams connect = new ConnectParams();
			connect.Server = args.Length > 0 ? args[0] : "(local)";
			connect.NTAuth = args.Length < 2;
			if (args.Length > 2)
			{
				connect.Login = args[1];
				connect.Password = args[2];
			}

			Form form = new Form();
			form.Text = "Host: " + connect.Server;
			form.Size = new System.Drawing.Size(1000, 700);
			MainContainerControlPlugin container = new MainContainerControlPlugin();
			container.Dock = DockStyle.Fill;
			container.SetConnection(connect);
			container.ShowGeneratedSql += delegate(object sender, UI.Wizards.UndoRedoWizard.ShowGeneratedSqlEventArgs e)
			{
				MessageBox.Show(form, e.Script, "SQL for " + e.Connection.Server);
			};
			form.Controls.Add(container);
			form.FormClosed += delegate { container.Dispose(); };
			Application.Run(form);
		}
	}
}
