using System;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.LogReader.SqlServer.UI;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	/// <summary>
	/// The program's main window as Program builds it, with a freshly read sample log open in its
	/// DML/DDL mode; and the closing of the modal window an action opens.
	/// </summary>
	public static class MainWindow
	{
		public static Form ShowLog()
		{
			Form form = new Form();
			MainContainerControlEnterprise container = new MainContainerControlEnterprise();
			container.Dock = DockStyle.Fill;
			form.Controls.Add(container);
			BarManager manager = new BarManager(new System.ComponentModel.Container());
			manager.Form = form;
			container.InitializeToolbar(new Bar(manager, "Tools"));
			form.Show();
			container.ResetData(null, ResetDataReason.Close);
			container.ResetData(SampleLog.Load(), ResetDataReason.Open);
			container.SetMode("LogDML");
			Ui.Pump();
			return form;
		}

		public static MainContainerControl Container(Form form)
		{
			return (MainContainerControl)form.Controls[0];
		}

		/// <summary>
		/// Runs the action, closes the first modal window it opens and gives that window's type.
		/// </summary>
		public static Type CloseModal(Form owner, Action action)
		{
			Type shown = null;
			using (Timer timer = new Timer())
			{
				timer.Tick += delegate
				{
					foreach (Form open in Application.OpenForms)
						if (open != owner && open.Modal && shown == null)
						{
							shown = open.GetType();
							open.Close();
							return;
						}
				};
				timer.Start();
				action();
				Ui.WaitFor(() => shown != null, 10000);
			}
			return shown;
		}
	}
}
