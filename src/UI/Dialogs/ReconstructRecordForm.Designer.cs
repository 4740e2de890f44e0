namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	partial class ReconstructRecordForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label m_lblStep;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.PictureBox m_picProgress;
		private System.Windows.Forms.ProgressBar m_progress;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReconstructRecordForm));
			this.m_lblStep = new System.Windows.Forms.Label();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_picProgress = new System.Windows.Forms.PictureBox();
			this.m_progress = new System.Windows.Forms.ProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.m_picProgress)).BeginInit();
			this.SuspendLayout();
			// 
			// m_lblStep
			// 
			resources.ApplyResources(this.m_lblStep, "m_lblStep");
			this.m_lblStep.Name = "m_lblStep";
			// 
			// m_btnCancel
			// 
			resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// 
			// m_picProgress
			// 
			resources.ApplyResources(this.m_picProgress, "m_picProgress");
			this.m_picProgress.Name = "m_picProgress";
			this.m_picProgress.TabStop = false;
			// 
			// m_progress
			// 
			resources.ApplyResources(this.m_progress, "m_progress");
			this.m_progress.Name = "m_progress";
			// 
			// ReconstructRecordForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.m_progress);
			this.Controls.Add(this.m_picProgress);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_lblStep);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReconstructRecordForm";
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReconstructRecordForm_FormClosing);
			this.VisibleChanged += new System.EventHandler(this.ReconstructRecordForm_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.m_picProgress)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
