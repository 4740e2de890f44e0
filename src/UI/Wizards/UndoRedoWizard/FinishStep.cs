/*
 * Final page of the undo/redo wizard that summarizes the run. On first display it locks the other
 * wizard buttons through FixFinishStep and then picks one of three summaries. If records were
 * executed, it shows counts of executed, succeeded and failed records. If the run failed as a
 * whole, it shows the stored error text. If nothing was executed, it shows an "open in editor"
 * message. The "view report" link is visible by default and leads to the step named "Report". It
 * stays visible only when at least one executed record has an error.
 */
using System;
using System.Text;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class FinishStep : Quest.Windows.UI.Wizard.Controls.Finish
	{
		//======================================================================

		public FinishStep()
		{
			InitializeComponent();

			StepName = "Finish";
			Title = Settings.GetString("Wizard_UndoRedo_FinishTitle");
			TopText = Settings.GetString("Wizard_UndoRedo_FinishDesc");
			LeftBackground = Settings.Images.WizardLeft;

			// Visible by default; OnFirstSelect hides it in every branch except when some executed
			// record failed.
			AdvancedLinkShow = true;
			AdvancedLinkText = Settings.GetString("Button_ViewReport");
		}
		//----------------------------------------------------------------------

		protected UndoRedoWizard wizard
		{
			get
			{
				// Gives null if the hosting form is not an UndoRedoWizard, and every member below
				// dereferences it without a check.
				return WizardForm as UndoRedoWizard;
			}
		}
		//----------------------------------------------------------------------

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.leftPanel)).BeginInit();
			this.rightPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// FinishStep
			// 
			this.AdvancedLinkClicked += new Quest.Windows.UI.Wizard.Controls.FinishEventHandler(this.FinishStep_ViewReportClicked);
			this.Name = "FinishStep";

			((System.ComponentModel.ISupportInitialize)(this.leftPanel)).EndInit();
			this.rightPanel.ResumeLayout(false);
			this.rightPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		//======================================================================

		public override void OnFirstSelect()
		{
			// Disables Next and Cancel, hides Back and Help, clears the exit prompt and marks the
			// wizard result as true, before Finish is enabled below.
			wizard.FixFinishStep();

			if (wizard.Properties.IsExecuted)
			{
				if (wizard.Properties.Error == string.Empty)
				{
					int totalcount = 0;
					int successcount = 0;
					int errorcount = 0;
					// Only records flagged IsExecuted are counted. For example, 5 records with 3
					// executed, one of which has a non-empty ExecError, gives total 3, success 2
					// and errors 1.
					foreach (WizardParams.LogRecordDescriptor record in wizard.Properties.Records)
					{
						if (record.IsExecuted)
						{
							totalcount++;
							if (record.ExecError == string.Empty) successcount++;
							else errorcount++;
						}
					}
					Summary = Settings.GetString("Wizard_UndoRedo_FinishTotals", totalcount) +
							  Environment.NewLine +
							  Settings.GetString("Wizard_UndoRedo_FinishSuccess", successcount) +
							  Environment.NewLine +
							  Settings.GetString("Wizard_UndoRedo_FinishErrors", errorcount);

					// Finish is enabled either way. With errors the report link stays visible,
					// pointing the user to the report.
					wizard.SetButtonEnabled(Quest.Windows.UI.WizardButtonType.FinishButton, true);
					if (errorcount > 0)
					{
						// The top text is replaced with a hint that names the report button, so
						// the user knows where to see the failures.
						TopText = Settings.GetString("Wizard_UndoRedo_FinishViewReportInfo", Settings.GetString("Button_ViewReport"));
					}
					else
					{
						AdvancedLinkShow = false;
					}
				}
				else
				{
					// A run-level error replaces the per-record counts entirely, and no report
					// link is offered.
					Summary = wizard.Properties.Error;
					wizard.SetButtonEnabled(Quest.Windows.UI.WizardButtonType.FinishButton, true);
					AdvancedLinkShow = false;
				}
			}
			else
			{
				Summary = Settings.GetString("Wizard_UndoRedo_FinishOpenInEditor");
				wizard.SetButtonEnabled(Quest.Windows.UI.WizardButtonType.FinishButton, true);
				AdvancedLinkShow = false;
			}
		}
		//----------------------------------------------------------------------

		public override void OnSelected(Quest.Windows.UI.WizardControlEventArgs e)
		{
			wizard.SetButtonText(Quest.Windows.UI.WizardButtonType.BackButton, Settings.GetString("Button_WizardBack"));
			wizard.Refresh();
		}
		//======================================================================

		private void FinishStep_ViewReportClicked(object sender, EventArgs e)
		{
			wizard.SelectStep("Report");
		}
	}
}
