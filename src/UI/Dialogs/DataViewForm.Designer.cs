namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	partial class DataViewForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel m_pnlButtons;
		private System.Windows.Forms.Button m_btnClose;
		private System.Windows.Forms.RichTextBox m_boxText;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataViewForm));
			this.m_pnlButtons = new System.Windows.Forms.Panel();
			this.m_btnClose = new System.Windows.Forms.Button();
			this.m_boxText = new System.Windows.Forms.RichTextBox();
			this.m_pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_pnlButtons
			// 
			this.m_pnlButtons.Controls.Add(this.m_btnClose);
			resources.ApplyResources(this.m_pnlButtons, "m_pnlButtons");
			this.m_pnlButtons.Name = "m_pnlButtons";
			// 
			// m_btnClose
			// 
			resources.ApplyResources(this.m_btnClose, "m_btnClose");
			this.m_btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnClose.Name = "m_btnClose";
			this.m_btnClose.UseVisualStyleBackColor = true;
			// 
			// m_boxText
			// 
			this.m_boxText.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.m_boxText, "m_boxText");
			this.m_boxText.Name = "m_boxText";
			this.m_boxText.ReadOnly = true;
			// 
			// DataViewForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.m_btnClose;
			this.Controls.Add(this.m_boxText);
			this.Controls.Add(this.m_pnlButtons);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataViewForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.m_pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
