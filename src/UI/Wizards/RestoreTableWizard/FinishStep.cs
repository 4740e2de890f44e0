/*
 * Final wizard page that reports the outcome of the restore held in Wizard.Properties. On first
 * display it puts the wizard into its finished state through FixFinishStep. On each selection it
 * picks a headline and builds a multi-line summary from RestoreRowCount, LostPageCount and
 * NewName.
 */
using System;
using System.Text;
using Quest.Windows.UI.Wizard.Controls;
using System.Data.SqlClient;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	/// <summary>
	/// Finish step of the restore table wizard.
	/// </summary>
	public class FinishStep : Finish
	{
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.leftPanel)).BeginInit();
			this.rightPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// FinishStep
			// 
			this.Name = "FinishStep";
			((System.ComponentModel.ISupportInitialize)(this.leftPanel)).EndInit();
			this.rightPanel.ResumeLayout(false);
			this.rightPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		public FinishStep()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.StepName = "Finish";
			this.TopText = string.Empty;
			this.LeftBackground = Settings.Images.WizardLeft;
		}

		protected RestoreTableWizard Wizard
		{
			get { return this.WizardForm as RestoreTableWizard; }
		}

		public override void OnFirstSelect()
		{
			base.OnFirstSelect();
			this.Title = string.Format(Settings.GetString("IsCompleted"), Wizard.Title);
			this.Wizard.FixFinishStep();
		}  

		public override void OnSelected(Windows.UI.WizardControlEventArgs e)
		{
			// Zero rows takes precedence over lost pages. For example, 0 rows with 3 lost pages
			// shows the no-data text, while 500 rows with 3 lost pages shows the with-lost text.
			if (this.Wizard.Properties.RestoreRowCount == 0)
			{
				this.TopText = Settings.GetString("Info_RecoverNoData");
			}
			else if (this.Wizard.Properties.LostPageCount > 0)
			{
				this.TopText = Settings.GetString("Info_RecoverWithLost");
			}
			else
			{
				this.TopText = Settings.GetString("Info_RecoverSuccess");
			}

			StringBuilder summary = new StringBuilder();
			// With no rows, lost pages select the error text and otherwise the empty-table text.
			// With rows, the summary lists the count and the new table name, and adds the lost
			// page count only when it is above zero.
			if (this.Wizard.Properties.RestoreRowCount == 0)
			{
				if (this.Wizard.Properties.LostPageCount > 0)
				{
					summary.Append(Settings.GetString("Info_RecoverError"));
				}
				else
				{
					summary.Append(Settings.GetString("Info_RecoverEmptyTable"));
				}
			}
			else
			{
				summary.Append(Settings.GetString("Info_RecoverRecordCount", this.Wizard.Properties.RestoreRowCount));
				summary.Append(Environment.NewLine);
				summary.Append(Settings.GetString("Info_RecoverIntoTable", this.Wizard.Properties.NewName));
				if (this.Wizard.Properties.LostPageCount > 0)
				{
					summary.Append(Environment.NewLine);
					summary.Append(Settings.GetString("Info_RecoverPagesLost", this.Wizard.Properties.LostPageCount));
				}
			}
			this.Summary = summary.ToString();
		}
	}
}
