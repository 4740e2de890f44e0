using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Shows the application's name, image, version and copyright.
	/// </summary>
	public class AboutDialog : Form
	{
		public AboutDialog()
		{
			Assembly assembly = typeof(AboutDialog).Assembly;
			Text = Settings.GetString("Title_About");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 170);
			BackColor = Color.White;

			PictureBox picture = new PictureBox();
			picture.SetBounds(12, 12, 64, 64);
			picture.SizeMode = PictureBoxSizeMode.Zoom;
			picture.Image = Settings.Images.HeaderAppImage;

			Label name = new Label();
			name.SetBounds(88, 12, 260, 24);
			// The name is shown bold and three points larger than the form's own font.
			name.Font = new Font(Font.FontFamily, Font.Size + 3, FontStyle.Bold);
			name.Text = Settings.AppName;

			object[] copyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			Label info = new Label();
			info.SetBounds(88, 44, 260, 80);
			info.Text = Settings.GetString("Info_Version", assembly.GetName().Version) + Environment.NewLine
				+ (copyright.Length > 0 ? ((AssemblyCopyrightAttribute)copyright[0]).Copyright : string.Empty);

			Button ok = new Button();
			ok.Text = Settings.GetString("btnOk");
			ok.SetBounds(273, 136, 75, 23);
			ok.DialogResult = DialogResult.OK;
			Controls.AddRange(new Control[] { picture, name, info, ok });
			AcceptButton = ok;
			CancelButton = ok;
		}
	}
}
