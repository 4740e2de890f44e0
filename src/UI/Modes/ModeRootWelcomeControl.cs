using System.Drawing;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.UI.Components;

namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	/// Welcome page shown for the root node of the server tree; it needs no connection and shows
	/// no log data.
	/// </summary>
	public class ModeRootWelcomeControl : ModeControlBase, IModeHandler
	{
		public ModeRootWelcomeControl()
		{
			ExtensionPanel panel = new ExtensionPanel();
			panel.Dock = DockStyle.Fill;
			panel.ShowBorder = false;
			panel.ShowEdge = true;
			panel.Padding = new Padding(20);

			Label title = new Label();
			title.Dock = DockStyle.Top;
			title.Height = 40;
			title.Font = new Font(Font.FontFamily, 14F, FontStyle.Bold);
			title.ForeColor = Color.FromArgb(255, 106, 0);
			title.Text = Settings.AppName;

			ExtensionLabel welcome = new ExtensionLabel();
			welcome.Dock = DockStyle.Top;
			welcome.AutoHeight = true;
			welcome.Text = Settings.GetString("WelcomeDescription");

			ExtensionLabel note = new ExtensionLabel();
			note.Dock = DockStyle.Top;
			note.AutoHeight = true;
			note.Padding = new Padding(0, 16, 0, 0);
			note.ForeColor = Color.FromArgb(46, 87, 137);
			note.Text = Settings.GetString("NoteDescription");

			// Docked controls stack from the last added, so the title is added last to sit on top.
			panel.Controls.Add(note);
			panel.Controls.Add(welcome);
			panel.Controls.Add(title);

			BackColor = Color.White;
			Controls.Add(panel);
			Name = "ModeRootWelcomeControl";
		}

		public override string ModeName
		{
			get { return "Welcome"; }
		}

		public override string ModeCaption
		{
			get { return Settings.GetString("Title_Welcome"); }
		}

		public override string ModeDescription
		{
			get
			{
				if (MainContainer != null && MainContainer.CurrentNode != null)
					return MainContainer.CurrentNode.Text;
				return string.Empty;
			}
		}

		public override int ModeImageIndex
		{
			// The plain page image of the other welcome pages.
			get { return 10; }
		}
	}
}
