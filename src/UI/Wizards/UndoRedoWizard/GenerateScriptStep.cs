/*
 * Builds undo or redo SQL for every selected log record on a background thread, while the page
 * shows a label and a 0–100 progress bar. Setting inProgress to true locks the page, hooks the
 * wizard's Cancel event and starts the worker. The worker ends in stop(), which moves to
 * "CheckScript", or in error(), which clears the scripts and returns to "Direction". Both of these
 * marshal to the UI thread and set inProgress to false. A failure on one record is stored on its
 * descriptor and does not stop the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.Windows.UI;
using Quest.Windows.UI.Wizard.Controls;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class GenerateScriptStep : BaseStep
	{
		private Label m_lblProgress;
		private ProgressBar m_progress;

		/// <summary>
		/// Non-null exactly while a generation run is active, and inProgress reports its state from
		/// this.
		/// </summary>
		private System.Threading.Thread m_thread;
		/// <summary>
		/// Set only when the worker hits an unexpected exception. After a cancel or a declined
		/// reconstruct prompt it stays null, so error() returns without a message box.
		/// </summary>
		private Exception m_error;
		//======================================================================

		public GenerateScriptStep()
		{
			InitializeComponent();

			StepName = "Generate";
			BannerCaption = Settings.GetString("Wizard_UndoRedo_GenerateTitle");
			BannerText = Settings.GetString("ScriptGererated");

			TopBanner = Settings.Images.WizardSteps.Images[1];
		}
        //----------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        //======================================================================

        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenerateScriptStep));
            this.m_lblProgress = new System.Windows.Forms.Label();
            this.m_progress = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            resources.ApplyResources(this.m_lblProgress, "m_lblProgress");
            this.m_lblProgress.Name = "m_lblProgress";

            resources.ApplyResources(this.m_progress, "m_progress");
            this.m_progress.Name = "m_progress";
			this.Controls.Add(this.m_progress);
			this.Controls.Add(this.m_lblProgress);
            this.Name = "GenerateScriptStep";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		//======================================================================

		private class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// Orders LogDetailInfo items by ascending SeqNo. Any other object type yields null
				// from the cast and throws.
				return ((x as LogDetailInfo).SeqNo.CompareTo((y as LogDetailInfo).SeqNo));
			}
		}
		//======================================================================

		private bool inProgress
		{
			get
			{
				return (m_thread != null);
			}
			set
			{
				if (value)
				{
					// The page is locked and Cancel is intercepted before the thread starts, so
					// the user cannot navigate away while a run is in progress.
					Wizard.LockSelectedControl();
					Wizard.Canceling += new WizardControlEventHandler(wizard_Canceling);

					m_lblProgress.Text = string.Empty;

					m_progress.Value = 0;

					m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(start));
					m_thread.Start();
				}
				else
				{
					m_thread = null;

					m_lblProgress.Text = string.Empty;

					// Removing a new delegate instance works because delegates compare equal when
					// they have the same target and method.
					Wizard.Canceling -= new WizardControlEventHandler(wizard_Canceling);
					Wizard.UnlockSelectedControl();
				}

				OnChanged(new WizardControlEventArgs(this));
			}
		}
		//----------------------------------------------------------------------

		public override void OnSelecting(WizardControlEventArgs e)
		{
			if (e.Direction == WizardDirection.Back)
			{
				// Going back from this page jumps straight to "Direction", and the default back
				// move is canceled.
				Wizard.SelectStep("Direction");
				e.Cancel = true;
			}
			else
				m_progress.Value = 0;
		}
		//----------------------------------------------------------------------

		public override void OnSelected(WizardControlEventArgs e)
		{
			if (e.Direction == WizardDirection.Forward)
			{
				// Repaints first so the page is visible before the worker starts updating it.
				Refresh();
				inProgress = true;
			}
		}
		//----------------------------------------------------------------------

		public override bool IsValid(ValidationMode mode)
		{
			// Blocks moving on while the worker thread exists.
			return !inProgress;
		}
		//======================================================================

		private void start()
		{
			m_error = null;
			try
			{
				// Prepares the script storage, which error() discards again with ClearScript if
				// the run does not finish.
				Wizard.Properties.InitScript();
				CallbackHandler callback = new CallbackHandler(this, Wizard.Properties.LogReader);

				// ---------------------------------------------------------
				//Step 1. Scripting.

				stepStart(Settings.GetString("Step_GenerateScript") + " ...");

				int percent = 0;
				int totalcount = Wizard.Properties.Records.Count;
				int currentcount = 0;

				foreach (WizardParams.LogRecordDescriptor desc in Wizard.Properties.Records)
				{
					// Resets the descriptor before its script is rebuilt, so a rerun starts each
					// record fresh.
					desc.Clear();

					try
					{
						LogRecord record = desc.Record;
						ObjectInfo info = null;

						// Only DML records get object info. For other records info stays null and
						// is passed to the generator as null.
						if (record.IsDML)
						{
							info = record.GetObjectInfo(false);
							if (info != null)
							{
								Wizard.Properties.LogReader.ParseRecordData(ref record, ref info);
								if (!info.Reconstructed)
									Wizard.Properties.LogReader.ReconstructRecord(ref record, ref info, callback);
							}

							// If the row could not be reconstructed, the user is asked whether to
							// go on. Declining ends the whole run through error() with no message
							// box.
							if (info == null || !info.Reconstructed)
							{
								if (!callback.QueryContinue("CANNOT_RECONSTRUCT", false, Settings.GetString("Info_CannotReconstructRecord")))
								{
									error();
									return;
								}
							}
						}

						// When IgnoreUncommited is set, uncommitted records are left without a
						// script but still count toward progress.
						if (!Wizard.Properties.IgnoreUncommited || desc.Record.Commited)
						{
							if (Wizard.Properties.Direction == Direction.Redo)
							{
								desc.Script = ScriptGenerator.GetRedoSQL(record, info, true);
								desc.ScriptWarning = ScriptGenerator.GetRedoWarnings(record, ref info);
							}
							else
							{
								desc.Script = ScriptGenerator.GetUndoSQL(record, info, true);
								desc.ScriptWarning = ScriptGenerator.GetUndoWarnings(record, ref info);
							}
						}
					}
					catch (Exception e)
					{
						// A per-record failure blanks that record's script, keeps the message, and
						// moves on to the next record.
						desc.Script = string.Empty;
						desc.ScriptError = e.Message;
					}

					currentcount++;
					// Progress is an integer percent, reported only when it changes. With 300
					// records, it advances at records 3, 6, 9 and so on. An empty list never
					// enters the loop, so no division by zero occurs.
					if (currentcount * 100 / totalcount != percent)
					{
						percent = currentcount * 100 / totalcount;
						stepProgress(this, percent);
					}
				}
				// ---------------------------------------------------------

				stop();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Cancel aborts the thread and lands here. m_error is null at this point, so the
				// page quietly returns to "Direction".
				error();
			}
			catch (Exception e)
			{
				m_error = e;
				error();
			}
		}
		//----------------------------------------------------------------------

		private delegate void ProgressStepDelegate(string stepName);
		//----------------------------------------------------------------------

		private void stop()
		{
			if (InvokeRequired)
			{
				// Invoke blocks the worker until the UI thread has run this method.
				Invoke(new System.Threading.ThreadStart(stop));
				return;
			}

			inProgress = false;

			// The normal end of a run moves on to checking the generated script.
			Wizard.SelectStep("CheckScript");
		}
		//----------------------------------------------------------------------

		private void error()
		{
			if (InvokeRequired)
			{
				Invoke(new System.Threading.ThreadStart(error));
				return;
			}

			inProgress = false;

			if (m_error != null)
			{
				Settings.WriteLog(m_error, false);
				MessageBox.Show(this, m_error.Message, Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Discards any partially generated scripts before the wizard goes back.
			Wizard.Properties.ClearScript();

			Wizard.SelectStep("Direction");
		}
		//----------------------------------------------------------------------

		private void initProgress()
		{
			if (InvokeRequired)
			{
				Invoke(new System.Threading.ThreadStart(initProgress));
				return;
			}

			m_progress.Minimum = 0;
			m_progress.Maximum = 100;
			m_progress.Value = 0;
		}
		//----------------------------------------------------------------------

		private bool stepProgress(object sender, int totalLoad)
		{
			// The worker waits for the UI thread to set the bar, and the result is always true.
			if (InvokeRequired)
				return (bool)Invoke(new LoadCallbackDelegate(stepProgress), sender, totalLoad);

			m_progress.Value = totalLoad;
			return true;
		}
		//----------------------------------------------------------------------

		private void stepStart(string stepName)
		{
			if (InvokeRequired)
			{
				Invoke(new ProgressStepDelegate(stepStart), stepName);
				return;
			}

			m_lblProgress.Text = stepName;
            m_lblProgress.Refresh();
		}
		//----------------------------------------------------------------------

		private void wizard_Canceling(object sender, WizardControlEventArgs e)
		{
			// The wizard's own cancel is always suppressed. The worker is paused while the
			// question is shown and resumed in both branches. If the user confirms, the worker is
			// aborted, and its handler then calls error().
			e.Cancel = true;
			if (m_thread == null)
                return;

			m_thread.Suspend();
			if (MessageBoxAdv.QueryConfirm(this, Settings.GetString("Query_CancelGenerateScript")))
			{
				m_thread.Resume();
				m_thread.Abort(); // trows ThreadAbortException
			}
			else
				m_thread.Resume();
		}
		//----------------------------------------------------------------------

    }
}
