/*
 * Final page of the wizard, summarising the generated view. On first selection it sets the title
 * and calls FixFinishStep, which locks the wizard in its finished state. Every selection rebuilds
 * the summary text from the view's command count and its first and last dates.
 */
using System;
using System.Text;
using System.Data;

using Quest.Windows.UI;

using Quest.LogReader.SqlServer.PL;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.Data;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    public class FinishStep : Quest.Windows.UI.Wizard.Controls.Finish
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
            : base()
        {
            InitializeComponent();

            StepName = "Finish";
            TopText = string.Empty;
            LeftBackground = Settings.Images.WizardLeft;
        }

        /// <summary>
        /// Null if the step is hosted by a form that is not a TableViewWizard.
        /// </summary>
        protected TableViewWizard Wizard
        {
            get { return WizardForm as TableViewWizard; }
        }

        public override void OnFirstSelect()
        {
            base.OnFirstSelect();
            Title = string.Format(Settings.GetString("IsCompleted"), Wizard.Title);
            Wizard.FixFinishStep();
        }
        /// <summary>
        /// The base handler is not called; only the summary is rebuilt.
        /// </summary>
        public override void OnSelected(WizardControlEventArgs e)
        {
            loadTotals();
        }

        private void loadTotals()
        {
            TopText = Settings.GetString("Wizard_TabView_FinishTitle");

            StringBuilder sb = new StringBuilder();
            // Reads View without a null check, so it relies on CreateStep moving here only after a
            // run that was not canceled.
            sb.Append(Settings.GetString("Wizard_LoadLog_FinishLoadTotal", Wizard.Properties.View.Count) + Environment.NewLine);
            sb.Append(Environment.NewLine);
            // DateTime.MinValue marks a date that is not known, and an "unknown" text is shown in
            // its place.
            if (Wizard.Properties.View.FirstDate != DateTime.MinValue)
            {
                sb.Append(Settings.GetString("Wizard_LoadLog_FinishFirstDate", Wizard.Properties.View.FirstDate) + Environment.NewLine);
            }
            else
            {
                sb.Append(Settings.GetString("Wizard_LoadLog_FinishFirstDateUnknown") + Environment.NewLine);
            }
            if (Wizard.Properties.View.LastDate != DateTime.MinValue)
            {
                sb.Append(Settings.GetString("Wizard_LoadLog_FinishLastDate", Wizard.Properties.View.LastDate) + Environment.NewLine);
            }
            else
            {
                sb.Append(Settings.GetString("Wizard_LoadLog_FinishLastDateUnknown") + Environment.NewLine);
            }

            Summary = sb.ToString();
        }
    }
}
