/*
 * Wizard page that performs the restore. When entered going forward, it starts a worker thread
 * that recreates the dropped table in the destination database under a free name and bulk-copies
 * the recovered rows into it, all inside one transaction. Progress reaches the label and bar
 * through the IProgressHandler methods via a CallbackHandler, and the wizard Cancel button becomes
 * a cancel request on that handler. When the worker ends, stop or error runs on the UI thread to
 * move to the next or previous step. Entering the page going backward skips straight to the
 * previous step.
 */
using System;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Threading;
using Quest.Windows.UI;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	/// <summary>
	/// Restore step for the RestoreTableWizard.
	/// </summary>
	public class RestoreStep : BaseStep, IProgressHandler
	{
		private Label	m_lblRestore;
		private ProgressBar m_progress;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Last reported percent; reset to 0 whenever a step starts.
		/// </summary>
		private int m_percent;
		private CallbackHandler m_callback;

		public RestoreStep()
		{
			InitializeComponent();
			this.StepName = "Restore";
			this.BannerCaption = Settings.GetString("Wizard_Recover_RecoverText");
			this.BannerText = Settings.GetString("Wizard_Recover_RecoverDesc");
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected(e);
			if (e.Direction == Quest.Windows.UI.WizardDirection.Next)
			{
				// The page stays locked and Cancel stays intercepted until OnDeselecting undoes
				// both.
				this.Wizard.LockSelectedControl();
				this.Wizard.Canceling += new WizardControlEventHandler(Wizard_Canceling);
				m_percent = 0;
				this.m_progress.Value = 0;
				m_callback = new CallbackHandler(this, this.Wizard.Properties.Reader, this);
				Thread thread = new Thread(new ThreadStart(execute));
				thread.Start();
			}
			else
			{
				this.Wizard.SelectStep(this.Index - 1);
			}
		}

		public override void OnDeselecting(WizardControlEventArgs e)
		{
			base.OnDeselecting(e);
			// Removing a new delegate still works because delegates compare equal by target and
			// method, so this detaches the handler added in OnSelected.
			this.Wizard.Canceling -= new WizardControlEventHandler(this.Wizard_Canceling);
			this.Wizard.UnlockSelectedControl();
		}

		private void execute()
		{
			try
			{
				restoreTable();
				// Control.Invoke runs stop or error on the UI thread, since both change the
				// selected wizard step.
				this.Invoke(new ThreadStart(stop));
			}
			catch (Exception ex)
			{
				this.Invoke(new WaitCallback(error), ex);
			}
		}

		private void restoreTable()
		{
			bool schemaOnly = false; //не имеет смысла создавать таблицу без записей
			// Cleared first so that a failure or a cancel leaves zero counts for FinishStep.
			this.Wizard.Properties.RestoreRowCount = 0;
			this.Wizard.Properties.LostPageCount = 0;
			LogReaderSQL reader = this.Wizard.Properties.Reader;
			LogRecord rec = reader.Records[this.Wizard.Properties.RecordIndex];

			this.m_callback.StartStep(0, Settings.GetString("Step_ConnectToDb") + " ...");
			SqlConnection destConnection = new SqlConnection(this.Wizard.Properties.ConnectParams.GetConnectionString());
			destConnection.Open();
			try
			{
				// Each IsCanceled check returns early. Inside the transaction block, the finally
				// then rolls back because commit is still false.
				if (this.m_callback.IsCanceled) return;

				ObjectInfo oi = rec.DDLInfo.OldObjectInfo.Clone(false);

				SqlCommand cmdInfo = destConnection.CreateCommand();
				cmdInfo.CommandText = "USE " + ScriptGenerator.GetBracketName(this.Wizard.Properties.ConnectParams.Database);
				cmdInfo.ExecuteNonQuery();

				cmdInfo.Transaction = destConnection.BeginTransaction("RestoreTable");
				bool commit = false;
				try
				{
					if (this.m_callback.IsCanceled) return;

					this.m_callback.StartStep(1, Settings.GetString("Step_CreateTable") + " ...");
					string newName;
					// Finds the first free name: the original, then Name_1, Name_2 and so on. For
					// example, if Orders and Orders_1 exist, object_id returns NULL first for
					// Orders_2, and the table is created under that name.
					for(int ii=0; ; ii++)
					{
						if (ii > 0)
							newName = oi.Name + "_" + ii;
						else
							newName = oi.Name;
						cmdInfo.Parameters.Clear();
						cmdInfo.CommandText = "SELECT object_id(@name)";
						cmdInfo.Parameters.AddWithValue("@name", ScriptGenerator.GetBracketName(oi.Owner, newName));
						if (cmdInfo.ExecuteScalar() is DBNull)
							break;
					}
					cmdInfo.Parameters.Clear();
					oi.Name = newName;
					this.Wizard.Properties.NewName = oi.FullName;
					cmdInfo.CommandText = ScriptGenerator.GetCreateTableSQL(reader, rec.DDLInfo.BegLsn, oi, schemaOnly);
					cmdInfo.ExecuteNonQuery();

					if (this.m_callback.IsCanceled) return;

					this.m_callback.StartStep(2, Settings.GetString("Step_RecoverTable") + " ...");
					IDataReader rd = reader.RestoreTable(rec, schemaOnly, this.m_callback);
					if (this.m_callback.IsCanceled) return;

					// KeepIdentity and KeepNulls write identity values and NULLs exactly as read,
					// instead of letting the server generate or default them. A timeout of 0 means
					// no limit, and progress fires every 1000 rows.
					SqlBulkCopyOptions op = SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls;
					SqlBulkCopy copy = new SqlBulkCopy(destConnection, op, cmdInfo.Transaction);
					copy.BulkCopyTimeout = 0;
					copy.NotifyAfter = 1000;
					copy.SqlRowsCopied += new SqlRowsCopiedEventHandler(copy_SqlRowsCopied);
					copy.DestinationTableName = ScriptGenerator.GetBracketName(oi);
					copy.WriteToServer(rd);

					if (this.m_callback.IsCanceled) return;
					this.Wizard.Properties.LostPageCount = this.m_callback.QueryCount;
					this.Wizard.Properties.RestoreRowCount = rd.RecordsAffected;
					// Commits only when at least one row was restored, so an empty result also
					// rolls back the table created above.
					commit = this.Wizard.Properties.RestoreRowCount > 0;
				}
				finally				
				{
					if (commit)
						cmdInfo.Transaction.Commit();
					else if (cmdInfo.Transaction != null)
						cmdInfo.Transaction.Rollback();
					cmdInfo.Transaction = null;
				}
			}
			finally					
			{
				destConnection.Close();
			}
		}

		/// <summary>
		/// These empty members complete the IProgressHandler contract.
		/// </summary>
		public void InitSteps(string[] stepNames)
		{}

		public void StartStep(int stepIndex, string stepName)
		{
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
		{ }

		private void copy_SqlRowsCopied(object sender, SqlRowsCopiedEventArgs e)
		{
			this.Wizard.Properties.RestoreRowCount = (int)e.RowsCopied;
			// Setting Abort stops the bulk copy at the next 1000-row notification once cancel has
			// been requested; RestoreRowCount keeps the count copied so far.
			e.Abort = m_callback.IsCanceled;
		}

		private void stop()
		{
			// A cancelled run returns to the previous step; a finished run goes on to the next
			// step.
			if (m_callback.IsCanceled)
				this.Wizard.SelectStep(Index - 1);
			else
				this.Wizard.SelectStep(Index + 1);
		}

		private void error(object state)
		{
			if (state is Exception)
			{
				// Exceptions are logged and reduced to their message; any other state is shown
				// through ToString.
				Settings.WriteLog((Exception)state, false);
				state = ((Exception)state).Message;
			}
			MessageBoxAdv.ShowError(this, state.ToString());
			this.Wizard.SelectStep(Index - 1);
		}

		private void Wizard_Canceling(object sender, WizardControlEventArgs e)
		{
			// Keeps the wizard open. The worker sees the cancel request at its next IsCanceled
			// check.
			e.Cancel = true;
			this.m_callback.QueryCancel(Settings.GetString("Query_CancelRecoverTable"));
		}

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreStep));
			this.m_lblRestore = new System.Windows.Forms.Label();
			this.m_progress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			resources.ApplyResources(this.m_lblRestore, "m_lblRestore");
			this.m_lblRestore.Name = "m_lblRestore";
			resources.ApplyResources(this.m_progress, "m_progress");
			this.m_progress.Name = "m_progress";
			this.m_progress.Step = 1;
			resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.m_progress);
			this.Controls.Add(this.m_lblRestore);
			this.Name = "RestoreStep";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
