using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Loads the log on a worker thread as soon as the step is reached, showing the progress of
	/// each loading step. Success moves on to Finish; a cancel or an error goes back.
	/// </summary>
	public class LoadStep : BaseStep, IProgressHandler
	{
		private Label m_lblStep;
		private ProgressBar m_progress;
		private CallbackHandler m_callback;

		public LoadStep()
		{
			m_lblStep = new Label();
			m_lblStep.Location = new Point(16, 24);
			m_lblStep.Size = new Size(440, 20);
			m_lblStep.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_progress = new ProgressBar();
			m_progress.Location = new Point(16, 48);
			m_progress.Size = new Size(440, 20);
			m_progress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(m_lblStep);
			Controls.Add(m_progress);
			Name = "LoadStep";

			StepName = "Load";
			BannerCaption = Settings.GetString("Wizard_LoadLog_LoadTitle");
			BannerText = Settings.GetString("Wizard_LoadLog_LoadDesc");
			TopBanner = Settings.Images.WizardSteps.Images[1];
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected(e);
			// Reached only forward: the finish step allows no way back.
			Wizard.LockSelectedControl();
			Wizard.Canceling += new WizardControlEventHandler(wizard_Canceling);
			m_lblStep.Text = string.Empty;
			m_progress.Value = 0;
			// A new callback for every load, so a cancel of an earlier one does not carry over.
			m_callback = new CallbackHandler(this, Wizard.Properties.LogReader, this);
			new Thread(new ThreadStart(execute)).Start();
		}

		public override void OnDeselecting(WizardControlEventArgs e)
		{
			base.OnDeselecting(e);
			Wizard.Canceling -= new WizardControlEventHandler(wizard_Canceling);
			Wizard.UnlockSelectedControl();
		}

		private void execute()
		{
			try
			{
				WizardProperties properties = Wizard.Properties;
				switch (properties.LoadMode)
				{
					case LogLoadMode.Online:
						properties.LogReader.LoadOnline(properties.Online, m_callback);
						break;
					case LogLoadMode.Offline:
						properties.LogReader.LoadOffline(properties.Offline, m_callback);
						break;
					case LogLoadMode.Backup:
						properties.LogReader.LoadBackup(properties.Backup, m_callback);
						break;
				}
				Invoke(new ThreadStart(stop));
			}
			catch (Exception ex)
			{
				Invoke(new WaitCallback(error), ex);
			}
		}

		private void stop()
		{
			if (m_callback.IsCanceled)
				back();
			else
				Wizard.SelectStep(Index + 1);
		}

		private void error(object state)
		{
			Exception ex = (Exception)state;
			Settings.WriteLog(ex, false);
			MessageBoxAdv.ShowError(this, ex.Message);
			back();
		}

		/// <summary>
		/// Returns to the previous step; when there is none (a refresh), the wizard closes without
		/// asking.
		/// </summary>
		private void back()
		{
			if (Index > 0)
			{
				Wizard.SelectStep(Index - 1);
			}
			else
			{
				Wizard.Canceling -= new WizardControlEventHandler(wizard_Canceling);
				Wizard.ExitMessage = string.Empty;
				Wizard.Close();
			}
		}

		private void wizard_Canceling(object sender, WizardControlEventArgs e)
		{
			// The wizard stays open; the load stops at its next check and stop() goes back.
			e.Cancel = true;
			m_callback.QueryCancel(Settings.GetString("Query_Cancel"));
		}

		#region IProgressHandler Members

		public void InitSteps(string[] stepNames)
		{
		}

		public void StartStep(int stepIndex, string stepName)
		{
			m_lblStep.Text = stepName;
			m_progress.Value = 0;
		}

		public void ProgressStep(int percent)
		{
			m_progress.Value = percent;
		}

		public void FinishStep()
		{
			m_progress.Value = 100;
		}

		#endregion
	}
}
