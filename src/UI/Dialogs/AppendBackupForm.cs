/*
 * Runs a backup attach on a worker thread behind a modal progress dialog. AppendBackup stores the
 * inputs, builds the callback and an unstarted thread, then blocks in ShowDialog. The first
 * VisibleChanged starts the thread, which calls AttachBackup and marshals stopOk or stopError back
 * to the form with Invoke. Those methods set m_allowClose before DialogResult. Until then, a close
 * attempt, the Cancel button and Escape only call the callback's QueryCancel.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Threading;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Summary description for AppendBackupForm.
	/// </summary>
	public partial class AppendBackupForm : System.Windows.Forms.Form, IProgressHandler
	{		
		/// <summary>
		/// Guards FormClosing. It is set only by stopOk and stopError, so the dialog closes only
		/// once the worker has finished.
		/// </summary>
		private bool m_allowClose;
		
		private LogReaderSQL m_reader;
		private string m_fullBackupName;
		private string[] m_diffBackupNames;
		private object m_sync = new object();

		private Thread m_thread;
		private CallbackHandler m_callback;

		public AppendBackupForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false without showing the dialog when the reader is already attached backward.
		/// Otherwise it returns true only when the worker ends through stopOk.
		/// </summary>
		public bool AppendBackup(IWin32Window owner, LogReaderSQL reader, string fullBackupName, string[] diffBackupNames)
		{
		    if (reader.IsAttachedBackward)
		    {
		        return false;
		    }

			m_reader = reader;
			m_fullBackupName = fullBackupName;
			m_diffBackupNames = diffBackupNames;
			
			m_callback = new CallbackHandler(this, m_reader, this);
			m_thread   = new Thread(new ThreadStart(execute));
		
			bool ret = (ShowDialog(owner) == DialogResult.OK);

			m_thread = null;
			return ret;
		}

		private void execute()
		{			
			try
			{
				m_reader.AttachBackup(m_fullBackupName, m_diffBackupNames, m_callback);

				if (!m_callback.IsCanceled)
				{
					// Invoke runs stopOk on the UI thread, because setting DialogResult closes the
					// modal form.
					this.Invoke(new stopOkDelegate(stopOk));
				}
				else
				{
					this.Invoke(new stopErrorDelegate(stopError), new object[]{string.Empty});
				}
			}
			catch(Exception ex)
			{
				this.Invoke(new stopErrorDelegate(stopError), new object[]{ex.Message});
			}			
		}

		delegate void stopOkDelegate();
		private void stopOk()
		{
			m_allowClose = true;
            // This must follow m_allowClose, because assigning DialogResult closes the form, which
            // raises FormClosing again.
            DialogResult = DialogResult.OK;
		}	

		delegate void stopErrorDelegate(string errorText);
		private void stopError(string errorText)
		{
			// An empty text marks a user cancel, so no message box is shown.
			if (errorText != string.Empty)
			{
				MessageBoxAdv.ShowError(this, errorText);
			}
			m_allowClose = true;
            DialogResult = DialogResult.Cancel;
		}					
	
		///////////////////////////////////////////////////////////////////////////
		// IProgressHandler implementation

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

		#region Events

		private void AppendBackupForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (!m_allowClose)
			{
				m_btnCancel_Click(this, EventArgs.Empty);
				e.Cancel = true;
			}
		}

		private void m_btnCancel_Click(object sender, System.EventArgs e)
		{
			m_callback.QueryCancel(Settings.GetString("Query_CancelReadBackup"));
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				m_btnCancel_Click(this, EventArgs.Empty);
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		private void AppendBackupForm_VisibleChanged(object sender, System.EventArgs e)
		{
			this.VisibleChanged -= new System.EventHandler(this.AppendBackupForm_VisibleChanged);
			m_thread.Start();
		}

		#endregion
	}
}
