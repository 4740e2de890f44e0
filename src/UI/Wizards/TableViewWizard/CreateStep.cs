/*
 * Runs view generation on a background thread and shows its progress in a label and a progress
 * bar. On forward selection it locks the wizard, redirects the Canceling event, creates a
 * CallbackHandler and starts a thread that calls WizardProperties.GenerateView. The
 * IProgressHandler methods update the label and bar as generation reports steps. When generation
 * returns, stop runs through Invoke and moves to the next step, or back to the previous one if the
 * run was canceled. Exceptions are logged, shown to the user, and send the wizard back a step.
 */
using System;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;

using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    public class CreateStep : BaseStep, DatabaseReader.SqlServer.PL.IProgressHandler
    {
        public CreateStep()
            : base()
        {
            InitializeComponent();
            StepName = "Create";
            BannerCaption = Settings.GetString("Wizard_TabView_CreateText");
            BannerText = Settings.GetString("Wizard_TabView_CreateDesc");
        }

        public override void OnSelected(WizardControlEventArgs e)
        {
            base.OnSelected(e);
            // Generation runs only when the step is reached going forward; arriving backward skips
            // straight to the previous step.
            if (e.Direction == WizardDirection.Forward)
            {
                Wizard.LockSelectedControl();
                // Subscribed here and removed in OnDeselecting, so one handler is attached for
                // each forward visit.
                Wizard.Canceling += new WizardControlEventHandler(Wizard_Canceling);

                m_percent = 0;
                m_progress.Value = 0;

                // A new handler is created for each run; stop and Wizard_Canceling both read this
                // instance, so a cancel from an earlier run does not carry over.
                m_callback = new CallbackHandler(this, Wizard.Properties.Reader, this);

                // The work runs off the UI thread so the form keeps responding and can accept a
                // cancel request.
                Thread th = new Thread(new ThreadStart(execute));
                th.Start();
            }
            else
            {
                Wizard.SelectStep(Index - 1);
            }
        }

        public override void OnDeselecting(WizardControlEventArgs e)
        {
            base.OnDeselecting(e);
            Wizard.Canceling -= new WizardControlEventHandler(Wizard_Canceling);
            Wizard.UnlockSelectedControl();
        }

        private void execute()
        {
            try
            {
                Wizard.Properties.GenerateView(m_callback);
                // Step navigation touches controls, so stop is marshalled to the UI thread.
                Invoke(new ThreadStart(stop));
            }
            catch (Exception ex)
            {
                // execute runs on the worker thread, so the error report is normally marshalled;
                // the direct call covers the case where no marshalling is needed.
                if (InvokeRequired)
                {
                    Invoke(new WaitCallback(error), new object[] { ex });
                }
                else
                {
                    error(ex);
                }
            }
        }

        #region IProgressHandler members
        public void InitSteps(string[] stepNames)
        {

        }
        public void StartStep(int stepIndex, string stepName)
        {
            // Each new stage resets the bar to zero and shows the stage name.
            m_lblRestore.Text = stepName;
            m_percent = 0;
            m_progress.Value = 0;
        }
        public void ProgressStep(int percent)
        {
            m_progress.Value = percent;
            m_percent = percent;
        }
        public void FinishStep()
        {

        }
        #endregion

        private void stop()
        {
            // A canceled run returns to the previous step; a finished run moves on to the
            // following step, which is Finish in the wizard's step order.
            if (m_callback.IsCanceled)
            {
                Wizard.SelectStep(Index - 1);
            }
            else
            {
                Wizard.SelectStep(Index + 1);
            }
        }
        private void error(object state)
        {
            // Exceptions are logged and reduced to their message; any other state object is shown
            // through ToString.
            if (state is Exception)
            {
                Settings.WriteLog(state as Exception, false);
                state = (state as Exception).Message;
            }
            MessageBoxAdv.ShowError(this, state.ToString());

            Wizard.SelectStep(this.Index - 1);
        }

        private void Wizard_Canceling(object sender, WizardControlEventArgs e)
        {
            // The wizard's own cancel is blocked, and the request goes to the callback's
            // QueryCancel with a prompt text instead.
            e.Cancel = true;
            m_callback.QueryCancel(Settings.GetString("Query_CancelGenerateView"));
        }

		#region IDisposable
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateStep));
			this.m_lblRestore = new System.Windows.Forms.Label();
			this.m_progress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// m_lblRestore
			// 
			resources.ApplyResources(this.m_lblRestore, "m_lblRestore");
			this.m_lblRestore.Name = "m_lblRestore";
			// 
			// m_progress
			// 
			resources.ApplyResources(this.m_progress, "m_progress");
			this.m_progress.Name = "m_progress";
			this.m_progress.Step = 1;
			// 
			// CreateStep
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_progress);
			this.Controls.Add(this.m_lblRestore);
			this.Name = "RestoreStep";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        #region Private members
        private int m_percent;
        private CallbackHandler m_callback;
        #endregion

        #region Controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_lblRestore;
        private System.Windows.Forms.ProgressBar m_progress;
        #endregion
	}
}
