/*
 * Relays progress updates and user prompts from a log reading operation to a Windows Forms owner
 * control, so a worker thread can call any member. Each progress or prompt method checks
 * InvokeRequired and, off the UI thread, re-enters itself synchronously through Control.Invoke.
 * Progress is then forwarded to an optional inner handler. Prompts raised from workers are
 * serialized by m_promptSync, and the cancel flag is shared under m_sync. Answers to continue
 * prompts and to the backup data query are cached, so later calls return without asking again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI
{
    class CallbackHandler : ICallbackHandler, IProgressHandler
    {
		/// <summary>
		/// Used both to detect and marshal to the UI thread and as the owner window of every dialog
		/// shown.
		/// </summary>
		private Control m_owner;
		private LogReaderSQL m_reader;

		/// <summary>
		/// May be null; progress calls then do nothing after marshaling.
		/// </summary>
		private IProgressHandler m_progress;

		/// <summary>
		/// Set by a refused continue prompt or a confirmed cancel; readers go through IsCanceled.
		/// </summary>
		private bool m_canceled;

		private int m_queryCount;

		public CallbackHandler(Control owner, LogReaderSQL reader)
			: this(owner, reader, null)
		{
		}

		public CallbackHandler(Control owner, LogReaderSQL reader, IProgressHandler progress)
		{
			m_owner = owner;
			m_reader = reader;
			m_progress = progress;
		}

		public int QueryCount
		{
			get { return m_queryCount; }
			set { m_queryCount = value; }
		}

		#region IProgressHandler Members

		private delegate void InitStepsDelegate(string[] stepNames);
		public void InitSteps(string[] stepNames)
		{
			// From a worker, the same method runs synchronously on the UI thread; the return keeps
			// the call from being forwarded twice.
			if (m_owner.InvokeRequired)
			{
				m_owner.Invoke(new InitStepsDelegate(InitSteps), new object[] {stepNames});
				return;
			}

			if (m_progress != null)
			{
				m_progress.InitSteps(stepNames);
			}
		}

		private delegate void StartStepDelegate(int stepIndex, string stepName);
		public void StartStep(int stepIndex, string stepName)
		{
			if (m_owner.InvokeRequired)
			{
				m_owner.Invoke(new StartStepDelegate(StartStep), new object[] {stepIndex, stepName});
				return;
			}

			if (m_progress != null)
			{
				m_progress.StartStep(stepIndex, stepName);
			}
		}

		private delegate void ProgressStepDelegate(int percent);
		public void ProgressStep(int percent)
		{
			if (m_owner.InvokeRequired)
			{
				m_owner.Invoke(new ProgressStepDelegate(ProgressStep), new object[] {percent});
				return;
			}

			// Only the upper bound is clamped: 130 becomes 100, while negative values pass through
			// unchanged.
			if (percent > 100)
				percent = 100;

			if (m_progress != null)
			{
				m_progress.ProgressStep(percent);
			}
		}

		private delegate void FinishStepDelegate();
		public void FinishStep()
		{
			if (m_owner.InvokeRequired)
			{
				m_owner.Invoke(new FinishStepDelegate(FinishStep));
				return;
			}

			if (m_progress != null)
			{
				m_progress.FinishStep();
			}
		}

		private object m_sync = new object();

		// Held by a worker while it waits on the UI thread for a prompt or warning. The cancel
		// question takes m_sync alone, so the UI thread never waits for a worker that waits for it.
		private object m_promptSync = new object();

		/// <summary>
		/// Holds only true entries, added when the user agrees to continue, so a type once accepted
		/// is not asked again unless repeat is set.
		/// </summary>
		private Dictionary<string, bool> m_queryContinue = new Dictionary<string, bool>();

		private delegate bool QueryContinueDelegate(string type, bool repeat, string message);
		public bool QueryContinue(string type, bool repeat, string message)
		{
			// A marshaled call increments this once on the worker and again in the UI-thread
			// re-entry.
			this.m_queryCount++;

			bool cont;
			// Stays true when the type is cached and repeat is false, so that path returns true
			// without a prompt; true here means go on.
			bool canceled = true;
			if (repeat || !m_queryContinue.TryGetValue(type, out cont))
			{
				if (m_owner.InvokeRequired)
				{
					lock (m_promptSync)
					{
						// The re-entry shows the prompt and updates the cache and cancel flag; its
						// result is returned as is.
						canceled = (bool)m_owner.Invoke(new QueryContinueDelegate(QueryContinue), new object[] { type, repeat, message });
					}
				}
				else if (MessageBoxAdv.ShowQuery(m_owner, message + Environment.NewLine + Settings.GetString("Query_Continue")))
				{
					m_queryContinue[type] = true;
				}
				else
				{
					// A refusal cancels the whole operation as well as returning false.
					m_canceled = true;
					canceled = false;
				}
			}
			return canceled;
		}

		private delegate string QueryPasswordDelegate(object target);
		public bool QueryPassword(object target, out string password)
		{
			if (m_owner.InvokeRequired)
			{
				lock (m_promptSync)
				{
					password = (string)m_owner.Invoke(new QueryPasswordDelegate(queryPassword), new object[] { target });
				}
			}
			else
			{
				password = queryPassword(target);
			}

			// False with a null password means the dialog was closed without OK.
			return password != null;
		}

		private string queryPassword(object target)
		{
			using (Dialogs.PasswordDialog dlg = new Quest.LogReader.SqlServer.UI.Dialogs.PasswordDialog())
			{
				if (target != null)
					dlg.BackupFileName = System.IO.Path.GetFileName(target.ToString());

				if (dlg.ShowDialog(m_owner) == DialogResult.OK)
					return dlg.Password;

				return null;
			}
		}

		/// <summary>
		/// Null until first asked; afterwards every call returns the stored answer without a
		/// dialog.
		/// </summary>
		private bool? m_queryData = null;

		private delegate bool QueryDataDelegate();
		public bool QueryData()
		{
			if (m_queryData == null)
			{
				if (m_owner.InvokeRequired)
				{
					lock (m_promptSync)
					{
						m_queryData = (bool)m_owner.Invoke(new QueryDataDelegate(QueryData));
					}
				}
				else
				{
					// No dialog is offered when the setting disallows it or the reader
					// IsAttachedBackward; false is then stored, as it is when the dialog ends
					// without OK.
					if (Settings.AllowQueryBackup && !m_reader.IsAttachedBackward)
					{
						using (Dialogs.QueryBackupDialog dlg = new Quest.LogReader.SqlServer.UI.Dialogs.QueryBackupDialog())
						{
							dlg.Reader = m_reader;

							if (dlg.ShowDialog(m_owner) == DialogResult.OK)
							{
								m_queryData = true;
								return true;
							}
						}
					}

					m_queryData = false;
				}
			}

			return m_queryData.Value;
		}

		public void QueryCancel(string message)
		{
			lock (m_sync)
			{
				// The confirmation is shown while m_sync is held, so threads reading IsCanceled
				// wait until the user answers; once canceled, no further confirmation appears.
				if (!m_canceled && MessageBoxAdv.QueryConfirm(m_owner, message))
				{
					m_canceled = true;
				}
			}
		}

		public bool IsCanceled
		{
			get
			{
				lock (m_sync)
				{
					return m_canceled;
				}
			}
		}

		public void ShowWarning(string message)
		{
			lock (m_promptSync)
			{
				if (m_owner.InvokeRequired)
				{
					m_owner.Invoke(new MethodInvoker(delegate { MessageBoxAdv.ShowWarning(m_owner, message); }));
				}
				else
				{
					MessageBoxAdv.ShowWarning(m_owner, message);
				}
			}
		}
		#endregion
    }
}
