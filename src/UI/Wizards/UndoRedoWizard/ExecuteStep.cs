/*
 * Wizard page that runs the generated script against the chosen database on a background thread,
 * then moves to the Finish step. Selecting the page sets inProgress, which builds the thread and
 * locks the wizard, then posts MSG_EXECUTE so WndProc starts the thread when the window handles
 * that message. The worker splits each record's script at GO lines and records per-record errors.
 * It updates progress and subscribes to cancelling through Invoke on the UI thread. A confirmed
 * cancel sets m_canceled, which the worker checks between lines and records, and executeStop
 * always clears the run and selects Finish.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Threading;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Base;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class ExecuteStep : BaseStep
	{
		/// <summary>
		/// Application-defined message this control posts to itself to delay starting the worker.
		/// </summary>
		private const uint MSG_EXECUTE = 0x8001;

		private IContainer components;
		private ProgressBar m_progress;
		private Label m_lblProgress;
		private Thread m_thread;
		private bool m_canceled;
		private bool m_canCancel;
		private int m_percent;

		public ExecuteStep()
		{
			InitializeComponent();

			StepName = "Execute";

			BannerCaption = Settings.GetString("Wizard_UndoRedo_ExecuteTitle");
			BannerText = Settings.GetString("ScriptExecuted");

			HelpPageName = "wp_undoredoexec.htm";
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecuteStep));
			this.m_lblProgress = new System.Windows.Forms.Label();
			this.m_progress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// m_lblProgress
			// 
			resources.ApplyResources(this.m_lblProgress, "m_lblProgress");
			this.m_lblProgress.Name = "m_lblProgress";
			// 
			// m_progress
			// 
			resources.ApplyResources(this.m_progress, "m_progress");
			this.m_progress.Name = "m_progress";
			this.m_progress.Step = 1;
			// 
			// ExecuteStep
			// 
			this.Controls.Add(this.m_progress);
			this.Controls.Add(this.m_lblProgress);
			this.Name = "ExecuteStep";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		
		/// <summary>
		/// A run is marked by m_thread being set: setting true resets progress to the 0..100 range
		/// and creates the thread without starting it, while setting false drops the thread,
		/// unlocks the wizard and jumps to Finish.
		/// </summary>
		private bool inProgress
		{
			get { return m_thread != null; }
			set
			{
				if (value)
				{
					m_canceled = false;
					m_progress.Minimum = 0;
					m_progress.Maximum = 100;
					m_progress.Value = 0;
					m_thread = new Thread(new ThreadStart(executeScript));
					Wizard.LockSelectedControl();
				}
				else
				{
					m_thread = null;
					Wizard.UnlockSelectedControl();
					Wizard.SelectStep("Finish");
				}
				OnChanged(new WizardControlEventArgs(this));
			}
		}

		public override void OnFirstSelect()
		{
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			inProgress = true;
			Wizard.Refresh();
			// Posting instead of starting now lets the selection finish and the page repaint
			// before the work begins.
			BaseForm.PostMessage(Handle, MSG_EXECUTE, 0, 0);
		}

		/// <summary>
		/// Reports invalid while a worker exists, so the step cannot be passed mid-run; with no
		/// Properties it counts as valid.
		/// </summary>
		public override bool IsValid(ValidationMode mode)
		{
			if (Wizard.Properties == null)
				return true;
			if (inProgress)
				return false;
			return true;
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == MSG_EXECUTE)
			{
				if (m_thread != null)
				{
					m_thread.Start();
				}
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		private void executeScript()
		{
			try
			{
				m_canceled = false;
				SqlConnection cn = new SqlConnection();
				SqlCommand cmd = cn.CreateCommand();

				// IsExecuted is set before connecting, so it is true even when the connection then
				// fails.
				Wizard.Properties.IsExecuted = true;
				Invoke(new ThreadStart(executeStart));
				cn.ConnectionString = Wizard.Properties.ConnectParams.GetConnectionString();
				try
				{
					cn.Open();

					executeCommand(cmd, "USE " + ScriptGenerator.GetBracketName(Wizard.Properties.ConnectParams.Database));
					executeCommands(cmd, ScriptGenerator.ScriptStart);
					m_percent = 0;
					int totalCount = Wizard.Properties.Records.Count;
					int current = 0;
					// Records with an empty script, or reached after a cancel, are skipped but
					// still counted toward progress; a failing record keeps its message in
					// ExecError and the loop continues.
					foreach(WizardParams.LogRecordDescriptor rec in Wizard.Properties.Records)
					{
						string script = rec.Script;
						if (script != string.Empty && !m_canceled)
						{
							try
							{
								executeCommands(cmd, script);
							}
							catch (Exception ex)
							{
								rec.ExecError = ex.Message;
							}
							rec.IsExecuted = true;
						}
						current++;
						// The UI is invoked only when the integer percent changes; with 3 records
						// it moves to 33, 66, then 100. An empty list never enters the loop, so a
						// totalCount of 0 is never divided by.
						if (current * 100 / totalCount != m_percent)
						{
							m_percent = current * 100 / totalCount;
							Invoke(new ThreadStart(performPercent));
						}
					}
				    m_percent = 100;
					Invoke(new ThreadStart(performPercent));
				}
				finally
				{
					// ScriptStop runs whenever the connection opened, even after a failure or
					// cancel; its own errors are swallowed so the close still happens.
					if (cn.State == System.Data.ConnectionState.Open)
					{
						try
						{
							executeCommands(cmd, ScriptGenerator.ScriptStop);
						}
						catch
						{}
						cn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				// Failures outside a single record, such as a failed open or USE, end the whole
				// run and are stored in Properties.Error.
				Wizard.Properties.Error = ex.Message;
			}
			finally
			{
				// Always runs, so the cancel handler is removed and the wizard moves to Finish
				// however the worker ends.
				Invoke(new ThreadStart(executeStop));
			}
		}

		/// <summary>
		/// Executes Transact-SQL by "GO" parts
		/// </summary>
		private void executeCommands(SqlCommand command, string commandText)
		{
			// GO is matched case-insensitively on a trimmed line and blank lines are dropped. For
			// example, lines A, GO, a blank line and B run A at the GO, then B after the loop
			// because no GO follows it.
			string[] strs = commandText.Replace("\r", "").Split(new char[] {'\n'});
			string current = string.Empty;
			foreach (string s in strs)
			{
				// On cancel the pending batch is discarded, so nothing more runs from this script.
				if (m_canceled)
				{
					current = string.Empty;
					break;
				}
				if (s.Trim().ToUpper() == "GO")
				{
					if (current != string.Empty)
					{
						executeCommand(command, current);
						current = string.Empty;
					}				
				}
				else 
				{
					if (s.Trim() == string.Empty)
						continue;
					if (current != string.Empty)
						current += Environment.NewLine;
					current += s;
				}
			}
			if (current != string.Empty)
			{	// "GO" is missed at end of script
				executeCommand(command, current);
			}
		}
		
		private void executeCommand(SqlCommand command, string commandText)
		{
			commandText = commandText.Trim();
			if (commandText != string.Empty)
			{
				command.CommandText = commandText;
				command.ExecuteNonQuery();
			}
		}

		private void executeStart()
		{
			m_canCancel = true;
			m_canceled = false;
			Wizard.Canceling += new WizardControlEventHandler(wizard_Canceling);
		}

		private void executeStop()
		{
			Wizard.Canceling -= new WizardControlEventHandler(wizard_Canceling);
			inProgress = false;
		}

		private void performPercent()
		{
			m_progress.Value = m_percent;
		}

		private void wizard_Canceling(object sender, WizardControlEventArgs e)
		{
			// The wizard's own cancel is always blocked here. The worker is paused while the
			// confirmation shows, and a yes only sets m_canceled, so the worker stops at its next
			// check and ends through its normal path.
			e.Cancel = true;
			if (m_thread == null)
				return;
			if (!m_canCancel)
				return;
			m_thread.Suspend();
			if (MessageBoxAdv.QueryConfirm(this, Settings.GetString("Query_CancelExecuteScript")))
			{
				m_canceled = true;
			}
			m_thread.Resume();
		}
	}
}
