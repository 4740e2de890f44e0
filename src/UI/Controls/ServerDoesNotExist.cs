using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Page shown in place of the server tasks when the selected server cannot be reached.
	/// </summary>
	public class ServerDoesNotExist : UserControl
	{
		public ServerDoesNotExist()
		{
			Label message = new Label();
			message.Dock = DockStyle.Top;
			message.Height = 60;
			message.Padding = new Padding(12);
			message.ForeColor = Color.DarkRed;
			message.Text = Settings.GetString("Info_ServerDoesNotExist");
			BackColor = Color.White;
			Controls.Add(message);
		}
	}
}
