using System;
using System.Drawing;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Chooses where the log is read from: a database on a server, detached database files or
	/// backups. The choice sets Properties.LoadMode and the steps that follow.
	/// </summary>
	public class SourceStep : BaseStep
	{
		/// <summary>
		/// Indexed by LogLoadMode.
		/// </summary>
		private RadioButton[] m_sources = new RadioButton[3];

		public SourceStep()
		{
			StepName = "Source";
			BannerCaption = Settings.GetString("Wizard_LoadLog_SourceTitle");
			BannerText = Settings.GetString("Wizard_LoadLog_SourceDesc");
			TopBanner = Settings.Images.WizardSteps.Images[2];

			string[] titles = new string[] {
				Settings.GetString("Wizard_LoadLog_OnlineTitle"),
				Settings.GetString("Wizard_LoadLog_OfflineTitle"),
				Settings.GetString("Wizard_LoadLog_BackupTitle") };
			string[] descriptions = new string[] {
				Settings.GetString("Wizard_LoadLog_OnlineDesc"),
				Settings.GetString("Wizard_LoadLog_OfflineDesc"),
				Settings.GetString("Wizard_LoadLog_BackupDesc") };

			for (int i = 0; i < m_sources.Length; i++)
			{
				RadioButton radio = new RadioButton();
				radio.Location = new Point(16, 16 + i * 64);
				radio.Size = new Size(440, 20);
				radio.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				radio.Font = new Font(Font, FontStyle.Bold);
				radio.Text = titles[i];
				radio.CheckedChanged += new EventHandler(source_CheckedChanged);

				Label description = new Label();
				description.Location = new Point(34, 38 + i * 64);
				description.Size = new Size(422, 36);
				description.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				description.Text = descriptions[i];

				Controls.Add(radio);
				Controls.Add(description);
				m_sources[i] = radio;
			}
			Name = "SourceStep";
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected(e);
			m_sources[(int)Wizard.Properties.LoadMode].Checked = true;
		}

		private void source_CheckedChanged(object sender, EventArgs e)
		{
			// Only the button that became checked counts; the one cleared by it is ignored.
			if (((RadioButton)sender).Checked && Wizard != null)
				Wizard.SetSource((LogLoadMode)Array.IndexOf(m_sources, sender));
		}
	}
}
