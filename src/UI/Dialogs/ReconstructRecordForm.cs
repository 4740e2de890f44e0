/*
 * Reconstructs one log record or a batch of them on a worker thread behind a modal progress
 * dialog. Both public methods fill the fields, build the callback and an unstarted thread for
 * execute or reconstruct, then block in ShowDialog; the first VisibleChanged starts that thread.
 * The worker marshals stopOk or stopError to the UI thread with Invoke, and those set m_allowClose
 * before DialogResult so the form can close. Until then, closing, Cancel and Escape only call
 * QueryCancel.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Threading;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Summary description for ReconstructRecordForm.
	/// </summary>
	public partial class ReconstructRecordForm : System.Windows.Forms.Form, IProgressHandler
	{		
		private bool m_allowClose;

		private LogReaderSQL m_reader;
		private LogRecord m_record;
		/// <summary>
		/// Holds one LogRecordReferer per input record for the batch path, and is cleared at the
		/// start of each batch call.
		/// </summary>
		private ArrayList m_records = new ArrayList();
		private object m_sync = new object();

		private Thread m_thread;
		private CallbackHandler m_callback;

		public ReconstructRecordForm()
		{
			InitializeComponent();
		}

		public bool ReconstructRecord(IWin32Window owner, LogReaderSQL reader, ref LogRecord record)
		{
			m_reader = reader;
			m_record = record;

			m_callback = new CallbackHandler(this, m_reader, this);
			m_thread   = new Thread(new ThreadStart(execute));
		
			bool ret = (ShowDialog(owner) == DialogResult.OK);
			// Copied back to the caller even when the dialog ends with Cancel.
			record = m_record;

			m_thread = null;
			return ret;
		}

		public bool ReconstructRecords(IWin32Window owner, LogReaderSQL reader, ref LogRecord[] records)
		{
			m_reader = reader;
			m_records.Clear();

			foreach (LogRecord record in records) 
			{
			    m_records.Add(new LogRecordReferer(record, reader));
			}

			m_callback = new CallbackHandler(this, m_reader, this);
			m_thread   = new Thread(new ThreadStart(reconstruct));
		
			bool ret = (ShowDialog(owner) == DialogResult.OK);
			// Builds a new array from each wrapper's Record property, in input order, whatever the
			// dialog result.
			records = new LogRecord[m_records.Count]; 
			for (int i = 0; i < m_records.Count; i++ ) 
			{
			    records[i] = ((LogRecordReferer)m_records[i]).Record;
			}

			m_thread = null;
			return ret;
		}

		private void execute()
		{			
			try
			{
				ObjectInfo objInfo = null;
				m_reader.ReconstructRecord(ref m_record, ref objInfo, m_callback);

				if (!m_callback.IsCanceled)
				{
					this.Invoke(new stopOkDelegate(stopOk));
				}
				else
				{
					this.Invoke(new stopErrorDelegate(stopError), new object[]{string.Empty});
				}
			}
			catch(Exception ex)
			{
				try
				{
					this.Invoke(new stopErrorDelegate(stopError), new object[]{ex.Message});
				}
				catch
				{
					// If Invoke itself fails, this still lets a later close attempt get past
					// FormClosing.
					m_allowClose = true;
				}
			}			
		}

		private void reconstruct()
		{			
			try
			{
				InitSteps(new string[1] { "" });

				int percentLast = 0;

				// With an empty batch the loop never runs, so nothing divides by zero and stopOk
				// is invoked at once.
				int total = m_records.Count;
				int cnt = 0;

				foreach (LogRecordReferer pair in m_records) 
				{			
				    LogRecord record = pair.Record;

					ObjectInfo objInfo = null;	
					m_reader.ReconstructRecord(ref record, ref objInfo, m_callback);

					if (m_callback.IsCanceled)
					{
						// A cancel stops the batch at the current record without reporting an
						// error text.
						this.Invoke(new stopErrorDelegate(stopError), new object[]{string.Empty});
						return;
					}

					cnt++;
					// Progress is sent only when the integer percent changes. With total 3, cnt 1,
					// 2 and 3 give 33, 66 and 100; with 1000 records, at most 100 updates are
					// sent.
					if (cnt*100/total != percentLast)
					{
						percentLast = cnt*100/total;
						ProgressStep(percentLast);

						Thread.Sleep(10);
					}
				}

				this.Invoke(new stopOkDelegate(stopOk));
			}
			catch(Exception ex)
			{
				try
				{
					this.Invoke(new stopErrorDelegate(stopError), new object[]{ex.Message});
				}
				catch
				{
					m_allowClose = true;
				}
			}			
		}

		delegate void stopOkDelegate();
		private void stopOk()
		{
			m_allowClose = true;
            DialogResult = DialogResult.OK;
		}	

		delegate void stopErrorDelegate(string errorText);
		private void stopError(string errorText)
		{
			if (errorText != string.Empty)
			{
				MessageBoxAdv.ShowError(this, errorText);
			}
			m_allowClose = true;
            DialogResult = DialogResult.Cancel;
		}					
	
		///////////////////////////////////////////////////////////////////////////
		// IProgressHandler implementation

        delegate void InitStepsDelegate(string[] stepNames);
		public void InitSteps(string[] stepNames)
		{
			// Called from the worker thread, so it re-enters itself on the UI thread through a
			// synchronous Invoke.
			if (InvokeRequired)
			{
				Invoke(new InitStepsDelegate(InitSteps), new object[] { stepNames });
				return;
			}

			m_progress.Minimum = 0;
			m_progress.Maximum = 100;
			m_progress.Value   = 0;
		}

		public void StartStep(int stepIndex, string stepName)
		{
		}

        delegate void ProgressStepDelegate(int percent);
		public void ProgressStep(int percent)
		{
			if (InvokeRequired)
			{
				Invoke(new ProgressStepDelegate(ProgressStep), new object[] { percent });
				return;
			}

			m_progress.Value = percent;
		}

		public void FinishStep()
		{
		}

		#region Events

		private void ReconstructRecordForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (!m_allowClose)
			{
				m_btnCancel_Click(this, EventArgs.Empty);
				// Closing is vetoed and turned into a cancel request. The form closes later, when
				// the worker's stop method sets DialogResult.
				e.Cancel = true;
			}
		}

		private void m_btnCancel_Click(object sender, System.EventArgs e)
		{
			m_callback.QueryCancel(Settings.GetString("Query_CancelReconstruct"));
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

		private void ReconstructRecordForm_VisibleChanged(object sender, System.EventArgs e)
		{
			// Unsubscribing first keeps the thread to a single Start, since a Thread cannot be
			// started twice.
			this.VisibleChanged -= new System.EventHandler(this.ReconstructRecordForm_VisibleChanged);
			m_thread.Start();
		}

		#endregion

		}
}
