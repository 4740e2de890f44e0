/*
 * Builds a white task panel of links for the root of the server tree. Each link stores an
 * ActionCode in its Tag, and a click passes that code to the main container's ExecuteAction. The
 * Mode properties give the host this page's name, caption, description and image.
 */
using System.Drawing;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.UI.Components;

namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	/// Task panel for the root node of the server tree: each link hands one action code to the
	/// main container. It needs no connection.
	/// </summary>
	public class ModeRootTasksControl : ModeControlBase, IModeHandler
	{
		/// <summary>
		/// Holds the links and the title, and fills the whole control.
		/// </summary>
		private ExtensionPanel m_pnlClient;

		public ModeRootTasksControl()
		{
			m_pnlClient = new ExtensionPanel();
			m_pnlClient.Dock = DockStyle.Fill;
			m_pnlClient.ShowBorder = false;
			m_pnlClient.ShowEdge = true;
			m_pnlClient.Padding = new Padding(20);

			// Docked controls stack from the last added, so the links are added bottom up.
			addLink("Read a transaction log", ActionCode.ReadLog);
			addLink("Import registered servers", ActionCode.GroupImport);
			addLink("Create a server group", ActionCode.GroupCreate);
			addLink("Register a SQL Server", ActionCode.ServerCreate);

			Label title = new Label();
			title.Dock = DockStyle.Top;
			title.Height = 32;
			title.Font = new Font(Font.FontFamily, 10F, FontStyle.Bold);
			title.Text = Settings.GetString("Title_Tasks");
			// The title is added after all the links, so it docks above them.
			m_pnlClient.Controls.Add(title);

			BackColor = Color.White;
			Controls.Add(m_pnlClient);
			Name = "ModeRootTasksControl";
		}

		private void addLink(string text, ActionCode action)
		{
			LinkLabel link = new LinkLabel();
			link.Dock = DockStyle.Top;
			link.Height = 24;
			link.Text = text;
			// link_LinkClicked casts this Tag back to ActionCode, so every link must carry one.
			link.Tag = action;
			link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);
			m_pnlClient.Controls.Add(link);
		}

		private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// With no main container attached, a click does nothing.
			if (MainContainer != null)
				MainContainer.ExecuteAction((ActionCode)((Control)sender).Tag);
		}

		public override string ModeName
		{
			get { return "RootTasks"; }
		}

		public override string ModeCaption
		{
			get { return Settings.GetString("Title_Tasks"); }
		}

		public override string ModeDescription
		{
			get
			{
				// Shows the text of the selected tree node, or an empty string when there is no
				// container or no node.
				if (MainContainer != null && MainContainer.CurrentNode != null)
					return MainContainer.CurrentNode.Text;
				return string.Empty;
			}
		}

		public override int ModeImageIndex
		{
			// Uses image index 10 in the menu image list.
			get { return (int)Constants.ModeImageID.ConfigTasks; }
		}
	}
}
