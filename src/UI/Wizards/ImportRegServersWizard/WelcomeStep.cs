/*
 * Shows the import wizard's welcome page with a "do not show this step next time" checkbox. Its
 * texts come from settings and its left picture from the shared ImagesContainer. When the user
 * leaves the page, OnDeselected copies the checkbox state into the hosting IRSWizard and raises
 * that wizard's change event only if the value differs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.Windows.UI.Wizard.Controls;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    internal class WelcomeStep : Welcome
    {
        private CheckBox m_cbHideWelcomeStep;

        /// <summary>
        /// Each SetChildIndex(…, 0) call moves a control to the front, so the checkbox, moved last,
        /// ends up on top.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_cbHideWelcomeStep = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.leftPanel)).BeginInit();
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.Size = new System.Drawing.Size(330, 160);
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.m_cbHideWelcomeStep);
            this.rightPanel.Controls.SetChildIndex(this.lblCaption, 0);
            this.rightPanel.Controls.SetChildIndex(this.lblDescription, 0);
            this.rightPanel.Controls.SetChildIndex(this.lblDescriptionBottom, 0);
            this.rightPanel.Controls.SetChildIndex(this.m_cbHideWelcomeStep, 0);
            // 
            // m_cbHideWelcomeStep
            // 
            this.m_cbHideWelcomeStep.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cbHideWelcomeStep.Location = new System.Drawing.Point(3, 285);
            this.m_cbHideWelcomeStep.Name = "m_cbHideWelcomeStep";
            this.m_cbHideWelcomeStep.Size = new System.Drawing.Size(299, 24);
            this.m_cbHideWelcomeStep.TabIndex = 4;
            this.m_cbHideWelcomeStep.Text = "&Do not show this step next time";
            this.m_cbHideWelcomeStep.CheckedChanged += new System.EventHandler(this.m_cbHideWelcomeStep_CheckedChanged);
            // 
            // WelcomeStep
            // 
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "WelcomeStep";
            ((System.ComponentModel.ISupportInitialize)(this.leftPanel)).EndInit();
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Runs after InitializeComponent, so the localized checkbox caption replaces the
        /// designer's text.
        /// </summary>
        public WelcomeStep()
            {
                InitializeComponent();

                StepName = "Welcome";
                Title = Settings.GetString("IRW_WelcomeTitle");
                Description = Settings.GetString("IRW_WelcomeText");
		        this.LeftBackground =ImagesContainer.Images.ImportWizardLeftStart;
                lblDescriptionBottom.Text=Settings.GetString("IRW_WelcomeNext");
                m_cbHideWelcomeStep.Text=Settings.GetString("IRW_HideWelcome");
                m_cbHideWelcomeStep.FlatStyle=FlatStyle.System;

            }

            /// <summary>
            /// The cast assumes the host is an IRSWizard. Example: if the stored flag is false and
            /// the box is ticked, the flag becomes true and the event fires once; leaving the page
            /// again unchanged fires nothing.
            /// </summary>
            public override void OnDeselected(WizardControlEventArgs e)
            {
                base.OnDeselected(e);
                if( ((IRSWizard)WizardForm).m_hideWelcomeStep !=m_cbHideWelcomeStep.Checked ) 
                {
                        ((IRSWizard)WizardForm).m_hideWelcomeStep=m_cbHideWelcomeStep.Checked;
                        ((IRSWizard)WizardForm).OnHideWelcomeStepChanged();
                }

            }

        private void m_cbHideWelcomeStep_CheckedChanged(object sender, System.EventArgs e)
        {

        }
    }
}
