/*
 * A start page with three panels: a tasks panel, a "disconnected" panel with a start link, and an
 * information note. Clicking the link asks the hosting main container to run the ReadLog action.
 * The note panel's height follows the note label's size, so the panel ends at the bottom of the
 * text.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Components;

using System.Drawing;

namespace Quest.LogReader.SqlServer.UI {
	/// <summary>
	/// Summary description for ModeDatabaseTasksControl.
	/// </summary>
	public class ModeDatabaseTasksControl : Modes.ModeControlBase, IModeHandler {
		private ExtensionPanel m_panelMain;
		private System.Windows.Forms.Panel m_pnlTasks;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel m_pnlDisconnected;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.PictureBox m_picStart;
		private System.Windows.Forms.LinkLabel m_lnkStart;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Panel m_pnlInfo;
		private System.Windows.Forms.PictureBox m_picNote;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label m_lblNote;
		private ExtensionLabel m_lblNoteText;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Replaced on every ResetData call; nothing else in this class assigns it.
		/// </summary>
		private LogReaderSQL m_reader;

		public ModeDatabaseTasksControl() {
			this.InitializeComponent();
			// Assigned after InitializeComponent so the settings text replaces whatever the
			// resources applied to the label.
			this.m_lblNoteText.Text = Settings.GetString("NoteDescription");
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeDatabaseTasksControl));
			this.m_panelMain = new ExtensionPanel();
			this.m_pnlInfo = new System.Windows.Forms.Panel();
			this.m_picNote = new System.Windows.Forms.PictureBox();
			this.label5 = new System.Windows.Forms.Label();
			this.m_lblNoteText = new Quest.LogReader.SqlServer.UI.Components.ExtensionLabel();
			this.m_lblNote = new System.Windows.Forms.Label();
			this.m_pnlDisconnected = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.m_picStart = new System.Windows.Forms.PictureBox();
			this.m_lnkStart = new System.Windows.Forms.LinkLabel();
			this.m_pnlTasks = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.m_panelMain.SuspendLayout();
			this.m_pnlInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picNote)).BeginInit();
			this.m_pnlDisconnected.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picStart)).BeginInit();
			this.m_pnlTasks.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// m_panelMain
			// 
			this.m_panelMain.Controls.Add(this.m_pnlInfo);
			this.m_panelMain.Controls.Add(this.m_pnlDisconnected);
			this.m_panelMain.Controls.Add(this.m_pnlTasks);
			resources.ApplyResources(this.m_panelMain, "m_panelMain");
			this.m_panelMain.Name = "m_panelMain";
			this.m_panelMain.ShowBorder = false;
			this.m_panelMain.ShowEdge = true;
			// 
			// m_pnlInfo
			// 
			this.m_pnlInfo.BackColor = Color.Transparent;
			this.m_pnlInfo.Controls.Add(this.m_picNote);
			this.m_pnlInfo.Controls.Add(this.label5);
			this.m_pnlInfo.Controls.Add(this.m_lblNoteText);
			this.m_pnlInfo.Controls.Add(this.m_lblNote);
			resources.ApplyResources(this.m_pnlInfo, "m_pnlInfo");
			this.m_pnlInfo.Name = "m_pnlInfo";
			// 
			// m_picNote
			// 
			resources.ApplyResources(this.m_picNote, "m_picNote");
			this.m_picNote.Name = "m_picNote";
			this.m_picNote.TabStop = false;
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label5.Name = "label5";
			// 
			// m_lblNoteText
			// 
			this.m_lblNoteText.AutoHeight = true;
			resources.ApplyResources(this.m_lblNoteText, "m_lblNoteText");
			this.m_lblNoteText.Name = "m_lblNoteText";
			this.m_lblNoteText.Resize += new System.EventHandler(this.m_lblNoteText_Resize);
			// 
			// m_lblNote
			// 
			resources.ApplyResources(this.m_lblNote, "m_lblNote");
			this.m_lblNote.ForeColor = Color.Red;
			this.m_lblNote.Name = "m_lblNote";
			// 
			// m_pnlDisconnected
			// 
			this.m_pnlDisconnected.BackColor = Color.Transparent;
			this.m_pnlDisconnected.Controls.Add(this.label4);
			this.m_pnlDisconnected.Controls.Add(this.m_picStart);
			this.m_pnlDisconnected.Controls.Add(this.m_lnkStart);
			resources.ApplyResources(this.m_pnlDisconnected, "m_pnlDisconnected");
			this.m_pnlDisconnected.Name = "m_pnlDisconnected";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// m_picStart
			// 
			resources.ApplyResources(this.m_picStart, "m_picStart");
			this.m_picStart.Name = "m_picStart";
			this.m_picStart.TabStop = false;
			// 
			// m_lnkStart
			// 
			resources.ApplyResources(this.m_lnkStart, "m_lnkStart");
			this.m_lnkStart.Name = "m_lnkStart";
			this.m_lnkStart.TabStop = true;
			this.m_lnkStart.LinkClicked += new LinkLabelLinkClickedEventHandler(this.m_lnkStart_LinkClicked);
			// 
			// m_pnlTasks
			// 
			this.m_pnlTasks.Controls.Add(this.label1);
			this.m_pnlTasks.Controls.Add(this.pictureBox1);
			resources.ApplyResources(this.m_pnlTasks, "m_pnlTasks");
			this.m_pnlTasks.Name = "m_pnlTasks";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// ModeDatabaseTasksControl
			// 
			this.BackColor = Color.White;
			this.Controls.Add(this.m_panelMain);
			this.Name = "ModeDatabaseTasksControl";
			resources.ApplyResources(this, "$this");
			this.m_panelMain.ResumeLayout(false);
			this.m_pnlInfo.ResumeLayout(false);
			this.m_pnlInfo.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picNote)).EndInit();
			this.m_pnlDisconnected.ResumeLayout(false);
			this.m_pnlDisconnected.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picStart)).EndInit();
			this.m_pnlTasks.ResumeLayout(false);
			this.m_pnlTasks.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region IModeHandler Members
		/// <summary>
		/// Walks up the parent chain and returns the nearest ancestor that implements IModeHandler,
		/// or null if none does. The walk starts at Parent, so this control never finds itself even
		/// though it implements the interface.
		/// </summary>
		private IModeHandler mainModeHandler
		{
			get {
				Control parent = this.Parent;
				while(parent != null)
				{
					if(parent is IModeHandler)
						break;
					parent = parent.Parent;
				}
				return parent as IModeHandler;
			}
		}
		#endregion		
		#region ILogModeControl Members
		public override string ModeName {
			get { return "WizardOpen"; }
		}

		public override string ModeCaption {
			get { return Settings.GetString("Title_Tasks"); }
		}

		public override string ModeDescription
		{
			get
			{
				// Falls back to an empty string when the control is not hosted in a main container
				// or no node is selected.
				if(MainContainer != null && MainContainer.CurrentNode != null)
					return MainContainer.CurrentNode.Text;
				return String.Empty;
			}
		}

		public override int ModeImageIndex {
			get { return 10; }
		}

		public override bool ConnectionNeed {
			get { return false; }
		}
		#endregion
		#region ILogReaderModeHandler members
		public override void ResetData(LogReaderSQL reader, ResetDataReason reason) {
			this.m_reader = reader;
		}
		#endregion

		private void m_lnkStart_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The link does nothing when no main container is attached.
			if(this.MainContainer == null)
				return;
			this.MainContainer.ExecuteAction(ActionCode.ReadLog);
		}

		private void m_lblNoteText_Resize(object sender, System.EventArgs e)
		{
			// Sets the panel to end exactly at the label's bottom edge. For example, a label at
			// Top 40 that grows to Height 60 gives a panel height of 100.
			m_pnlInfo.Height = m_lblNoteText.Top + m_lblNoteText.Height;
		}
	}
}
