namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	partial class AppendBackupForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label m_lblStep;
		private System.Windows.Forms.ProgressBar m_progress;
		private System.Windows.Forms.Button m_btnCancel;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppendBackupForm));
			this.m_lblStep = new System.Windows.Forms.Label();
			this.m_progress = new System.Windows.Forms.ProgressBar();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lblStep
			// 
			resources.ApplyResources(this.m_lblStep, "m_lblStep");
			this.m_lblStep.Name = "m_lblStep";
			// 
			// m_progress
			// 
			resources.ApplyResources(this.m_progress, "m_progress");
			this.m_progress.Name = "m_progress";
			this.m_progress.Step = 1;
			// 
			// m_btnCancel
			// 
			resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// 
			// AppendBackupForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_progress);
			this.Controls.Add(this.m_lblStep);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AppendBackupForm";
			this.ShowInTaskbar = false;
			this.VisibleChanged += new System.EventHandler(this.AppendBackupForm_VisibleChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AppendBackupForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
