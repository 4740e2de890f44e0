using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Read-log wizard: Welcome, Source, the init step of the chosen source, AddBackups, Load and
	/// Finish. The wizard moves through its steps in order, so the steps after Source are rebuilt
	/// whenever the source changes.
	/// </summary>
	public class LoadLogWizard : WizardForm
	{
		private WizardProperties m_properties = new WizardProperties();
		private bool m_wizardResult;

		private WelcomeStep m_welcome = new WelcomeStep();
		private SourceStep m_source = new SourceStep();
		/// <summary>
		/// Indexed by LogLoadMode.
		/// </summary>
		private BaseStep[] m_initSteps = new BaseStep[] { new InitOnlineStep(), new InitOfflineStep(), new InitBackupStep() };
		private AddBackupsStep m_addBackups = new AddBackupsStep();
		private LoadStep m_load = new LoadStep();
		private FinishStep m_finish = new FinishStep();

		public LoadLogWizard()
		{
			Title = Settings.GetString("Wizard_LoadLog_Title");
			if (Settings.ShowConfirmations)
			{
				ExitMessage = Settings.GetString("DoYouWantToExitFrom") + " " + Title + "?";
				AlwaysAskExitMessage = true;
			}
			else
			{
				ExitMessage = string.Empty;
				AlwaysAskExitMessage = false;
			}
			ShowNavigationPanel = false;
			btnHelp.Visible = false;

			addStep(m_welcome);
			addStep(m_source);
			SetSource(m_properties.LoadMode);
		}

		/// <summary>
		/// True once the log is loaded and the finish step is reached.
		/// </summary>
		public bool WizardResult
		{
			get { return m_wizardResult; }
		}

		public WizardProperties Properties
		{
			get { return m_properties; }
		}

		/// <summary>
		/// Takes the connection of the host; the online step starts from it.
		/// </summary>
		public void SetConnection(ConnectParams cp)
		{
			m_properties.Online.ConnectParams = cp;
		}

		/// <summary>
		/// The caller has chosen the source, so the Source step is left out.
		/// </summary>
		public void SetLoadMode(LogLoadMode loadMode)
		{
			Remove(m_source.StepName);
			SetSource(loadMode);
		}

		/// <summary>
		/// Reloads the log with the parameters of its last load: only the Load and Finish steps are
		/// shown, and loading starts at once.
		/// </summary>
		public void SetRefreshMode(LogReaderSQL logReader)
		{
			LoadParameters parameters = logReader.LoadParameters;
			switch (parameters.LoadMode)
			{
				case LogLoadMode.Online:
					m_properties.Online.Copy(parameters);
					break;
				case LogLoadMode.Offline:
					m_properties.Offline.Copy(parameters);
					break;
				case LogLoadMode.Backup:
					m_properties.Backup.Copy(parameters);
					break;
			}
			m_properties.LoadMode = parameters.LoadMode;
			Remove(m_welcome.StepName);
			Remove(m_source.StepName);
			removeTail();
			addStep(m_load);
			addStep(m_finish);
		}

		/// <summary>
		/// Sets the load mode and puts its init step, AddBackups, Load and Finish after the steps
		/// that stay.
		/// </summary>
		internal void SetSource(LogLoadMode loadMode)
		{
			m_properties.LoadMode = loadMode;
			removeTail();
			addStep(m_initSteps[(int)loadMode]);
			addStep(m_addBackups);
			addStep(m_load);
			addStep(m_finish);
		}

		/// <summary>
		/// Called by the finish step: the log is loaded, so there is no way back and no cancel.
		/// </summary>
		internal void FixFinishStep()
		{
			SetButtonEnabled(WizardButtonType.Back, false);
			SetButtonEnabled(WizardButtonType.Next, false);
			SetButtonEnabled(WizardButtonType.Cancel, false);
			SetCloseButtonState(false);
			ExitMessage = string.Empty;
			m_wizardResult = true;
		}

		private void removeTail()
		{
			foreach (BaseStep step in m_initSteps)
				Remove(step.StepName);
			Remove(m_addBackups.StepName);
			Remove(m_load.StepName);
			Remove(m_finish.StepName);
		}

		private void addStep(IWizardControl step)
		{
			step.Index = Add(step);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Steps left out of the wizard have no parent to dispose them.
				Control[] steps = new Control[] { m_welcome, m_source, m_initSteps[0], m_initSteps[1], m_initSteps[2], m_addBackups, m_load, m_finish };
				foreach (Control step in steps)
				{
					if (step.Parent == null)
						step.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
