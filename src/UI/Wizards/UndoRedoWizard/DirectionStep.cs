/*
 * Wizard page that chooses whether the script undoes or redoes the selected log records and
 * whether uncommitted transactions are ignored, storing both in Wizard.Properties.
 */
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class DirectionStep : BaseStep
	{
		private RadioButton radioRedo;
		private CheckBox m_chkIgnoreUncommited;
		private RadioButton radioUndo;

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectionStep));
			this.radioRedo = new System.Windows.Forms.RadioButton();
			this.radioUndo = new System.Windows.Forms.RadioButton();
			this.m_chkIgnoreUncommited = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// radioRedo
			// 
			this.radioRedo.Checked = true;
			resources.ApplyResources(this.radioRedo, "radioRedo");
			this.radioRedo.Name = "radioRedo";
			this.radioRedo.TabStop = true;
			// 
			// radioUndo
			// 
			resources.ApplyResources(this.radioUndo, "radioUndo");
			this.radioUndo.Name = "radioUndo";
			// 
			// m_chkIgnoreUncommited
			// 
			resources.ApplyResources(this.m_chkIgnoreUncommited, "m_chkIgnoreUncommited");
			this.m_chkIgnoreUncommited.Name = "m_chkIgnoreUncommited";
			this.m_chkIgnoreUncommited.UseVisualStyleBackColor = true;
			// 
			// DirectionStep
			// 
			this.Controls.Add(this.m_chkIgnoreUncommited);
			this.Controls.Add(this.radioUndo);
			this.Controls.Add(this.radioRedo);
			this.Name = "DirectionStep";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public DirectionStep()
		{
			InitializeComponent();

			StepName = "Direction";

			BannerCaption = Settings.GetString("Wizard_UndoRedo_DirectTitle");
			BannerText = Settings.GetString("ChooseUndoRedo");
			TopBanner = Settings.Images.WizardSteps.Images[8];
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			// The checkbox is refreshed from Properties each time the page is shown.
			m_chkIgnoreUncommited.Checked = Wizard.Properties.IgnoreUncommited;
			base.OnSelected (e);
		}

		/// <summary>
		/// Writes both settings on every exit, forward or back; any state other than Undo checked
		/// is stored as Redo, which is also the default the designer checks.
		/// </summary>
		public override void OnDeselecting(WizardControlEventArgs e)
		{	
			if (radioUndo.Checked)
			{
				Wizard.Properties.Direction = Direction.Undo;
			}
			else
			{
				Wizard.Properties.Direction = Direction.Redo;
			}
			Wizard.Properties.IgnoreUncommited = m_chkIgnoreUncommited.Checked;
			base.OnDeselecting(e);

		}
	}
}
