/*
 * Shows the plugin's welcome page. The welcome text and the note text come from Settings strings.
 * Two links forward their clicks to MainContainer as the AgentInstall and ReadLog actions. The
 * mode needs no connection, and ResetData only keeps the reader it is given. The two auto-height
 * text labels each resize their own panel so the panel fits the wrapped text.
 */
namespace Quest.LogReader.SqlServer.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Quest.LogReader.SqlServer.PL;
	using Quest.LogReader.SqlServer.UI.Modes;
	using Quest.LogReader.SqlServer.UI.Components;

	/// <summary>
	/// Summary description for ModePluginWelcomeControl.
	/// </summary>
	public class ModePluginWelcomeControl : ModeControlBase, IModeHandler
	{
		private ExtensionPanel m_panelMain;
		private System.Windows.Forms.Panel m_pnlTasks;
		private System.Windows.Forms.Panel m_pnlInfo;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox m_picNote;
		private ExtensionLabel m_lblNoteText;
		private System.Windows.Forms.Label m_lblNote;
		private System.Windows.Forms.Label m_lblTasks;
		private System.Windows.Forms.PictureBox m_picTasks;
		private System.Windows.Forms.Label m_lblWelcome;
		private System.Windows.Forms.PictureBox m_picWelcome;
		private ExtensionLabel m_lblWelcomeText;
		private System.Windows.Forms.Panel m_pnlWelcome;
		private System.Windows.Forms.Panel m_pnlAgent;
		private System.Windows.Forms.LinkLabel m_linkReadLogFile;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.Label m_lblReadLog;
		private System.Windows.Forms.PictureBox m_picInstall;
		private System.Windows.Forms.LinkLabel m_lnkInstall;
		private System.Windows.Forms.Label m_lblAgentNotInst;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by ResetData; no other code in this class reads it.
		/// </summary>
		private LogReaderSQL m_reader = null;

		#region Constructor/Disposal
		public ModePluginWelcomeControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// These texts are assigned after InitializeComponent, so they replace whatever text
			// ApplyResources gave the labels.
			m_lblWelcomeText.Text = Settings.GetString(@"WelcomeDescription");
			m_lblNoteText.Text = Settings.GetString(@"NoteDescription");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModePluginWelcomeControl));
			this.m_panelMain = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
			this.m_pnlInfo = new System.Windows.Forms.Panel();
			this.m_picNote = new System.Windows.Forms.PictureBox();
			this.label5 = new System.Windows.Forms.Label();
			this.m_lblNoteText = new Quest.LogReader.SqlServer.UI.Components.ExtensionLabel();
			this.m_lblNote = new System.Windows.Forms.Label();
			this.m_pnlAgent = new System.Windows.Forms.Panel();
			this.m_linkReadLogFile = new System.Windows.Forms.LinkLabel();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.m_lblReadLog = new System.Windows.Forms.Label();
			this.m_picInstall = new System.Windows.Forms.PictureBox();
			this.m_lnkInstall = new System.Windows.Forms.LinkLabel();
			this.m_lblAgentNotInst = new System.Windows.Forms.Label();
			this.m_pnlTasks = new System.Windows.Forms.Panel();
			this.m_lblTasks = new System.Windows.Forms.Label();
			this.m_picTasks = new System.Windows.Forms.PictureBox();
			this.m_pnlWelcome = new System.Windows.Forms.Panel();
			this.m_lblWelcomeText = new Quest.LogReader.SqlServer.UI.Components.ExtensionLabel();
			this.m_lblWelcome = new System.Windows.Forms.Label();
			this.m_picWelcome = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.m_panelMain.SuspendLayout();
			this.m_pnlInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picNote)).BeginInit();
			this.m_pnlAgent.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_picInstall)).BeginInit();
			this.m_pnlTasks.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picTasks)).BeginInit();
			this.m_pnlWelcome.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picWelcome)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// m_panelMain
			// 
			resources.ApplyResources(this.m_panelMain, "m_panelMain");
			this.m_panelMain.Controls.Add(this.m_pnlInfo);
			this.m_panelMain.Controls.Add(this.m_pnlAgent);
			this.m_panelMain.Controls.Add(this.m_pnlTasks);
			this.m_panelMain.Controls.Add(this.m_pnlWelcome);
			this.m_panelMain.Name = "m_panelMain";
			this.m_panelMain.ShowBorder = false;
			this.m_panelMain.ShowEdge = true;
			// 
			// m_pnlInfo
			// 
			this.m_pnlInfo.BackColor = System.Drawing.Color.Transparent;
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
			this.m_lblNote.ForeColor = System.Drawing.Color.Red;
			this.m_lblNote.Name = "m_lblNote";
			// 
			// m_pnlAgent
			// 
			this.m_pnlAgent.BackColor = System.Drawing.Color.Transparent;
			this.m_pnlAgent.Controls.Add(this.m_linkReadLogFile);
			this.m_pnlAgent.Controls.Add(this.pictureBox3);
			this.m_pnlAgent.Controls.Add(this.m_lblReadLog);
			this.m_pnlAgent.Controls.Add(this.m_picInstall);
			this.m_pnlAgent.Controls.Add(this.m_lnkInstall);
			this.m_pnlAgent.Controls.Add(this.m_lblAgentNotInst);
			resources.ApplyResources(this.m_pnlAgent, "m_pnlAgent");
			this.m_pnlAgent.Name = "m_pnlAgent";
			// 
			// m_linkReadLogFile
			// 
			resources.ApplyResources(this.m_linkReadLogFile, "m_linkReadLogFile");
			this.m_linkReadLogFile.Name = "m_linkReadLogFile";
			this.m_linkReadLogFile.TabStop = true;
			this.m_linkReadLogFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkStart_LinkClicked);
			// 
			// pictureBox3
			// 
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			// 
			// m_lblReadLog
			// 
			resources.ApplyResources(this.m_lblReadLog, "m_lblReadLog");
			this.m_lblReadLog.Name = "m_lblReadLog";
			// 
			// m_picInstall
			// 
			resources.ApplyResources(this.m_picInstall, "m_picInstall");
			this.m_picInstall.Name = "m_picInstall";
			this.m_picInstall.TabStop = false;
			// 
			// m_lnkInstall
			// 
			resources.ApplyResources(this.m_lnkInstall, "m_lnkInstall");
			this.m_lnkInstall.Name = "m_lnkInstall";
			this.m_lnkInstall.TabStop = true;
			this.m_lnkInstall.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkInstall_LinkClicked);
			// 
			// m_lblAgentNotInst
			// 
			resources.ApplyResources(this.m_lblAgentNotInst, "m_lblAgentNotInst");
			this.m_lblAgentNotInst.Name = "m_lblAgentNotInst";
			// 
			// m_pnlTasks
			// 
			this.m_pnlTasks.BackColor = System.Drawing.Color.Transparent;
			this.m_pnlTasks.Controls.Add(this.m_lblTasks);
			this.m_pnlTasks.Controls.Add(this.m_picTasks);
			resources.ApplyResources(this.m_pnlTasks, "m_pnlTasks");
			this.m_pnlTasks.Name = "m_pnlTasks";
			// 
			// m_lblTasks
			// 
			resources.ApplyResources(this.m_lblTasks, "m_lblTasks");
			this.m_lblTasks.Name = "m_lblTasks";
			// 
			// m_picTasks
			// 
			resources.ApplyResources(this.m_picTasks, "m_picTasks");
			this.m_picTasks.Name = "m_picTasks";
			this.m_picTasks.TabStop = false;
			// 
			// m_pnlWelcome
			// 
			this.m_pnlWelcome.BackColor = System.Drawing.Color.Transparent;
			this.m_pnlWelcome.Controls.Add(this.m_lblWelcomeText);
			this.m_pnlWelcome.Controls.Add(this.m_lblWelcome);
			this.m_pnlWelcome.Controls.Add(this.m_picWelcome);
			resources.ApplyResources(this.m_pnlWelcome, "m_pnlWelcome");
			this.m_pnlWelcome.Name = "m_pnlWelcome";
			// 
			// m_lblWelcomeText
			// 
			this.m_lblWelcomeText.AutoHeight = true;
			resources.ApplyResources(this.m_lblWelcomeText, "m_lblWelcomeText");
			this.m_lblWelcomeText.Name = "m_lblWelcomeText";
			this.m_lblWelcomeText.Resize += new System.EventHandler(this.m_lblWelcomeText_Resize);
			// 
			// m_lblWelcome
			// 
			resources.ApplyResources(this.m_lblWelcome, "m_lblWelcome");
			this.m_lblWelcome.Name = "m_lblWelcome";
			// 
			// m_picWelcome
			// 
			resources.ApplyResources(this.m_picWelcome, "m_picWelcome");
			this.m_picWelcome.Name = "m_picWelcome";
			this.m_picWelcome.TabStop = false;
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// ModePluginWelcomeControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.m_panelMain);
			this.Name = "ModePluginWelcomeControl";
			resources.ApplyResources(this, "$this");
			this.m_panelMain.ResumeLayout(false);
			this.m_pnlInfo.ResumeLayout(false);
			this.m_pnlInfo.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picNote)).EndInit();
			this.m_pnlAgent.ResumeLayout(false);
			this.m_pnlAgent.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_picInstall)).EndInit();
			this.m_pnlTasks.ResumeLayout(false);
			this.m_pnlTasks.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picTasks)).EndInit();
			this.m_pnlWelcome.ResumeLayout(false);
			this.m_pnlWelcome.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picWelcome)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region IModeHandler Members
		/// <summary>
		/// Walks up the Parent chain and returns the first ancestor that implements IModeHandler.
		/// It returns null when there is none, for example before the control is placed in a
		/// container.
		/// </summary>
		private IModeHandler mainModeHandler
		{
			get
			{
				Control c = this.Parent;
				while (c != null)
				{
					if (c is IModeHandler)
						break;
					c = c.Parent;
				}
				return c as IModeHandler;
			}
		}

		public override string ModeName
		{
			get
			{
				return @"Welcome";
			}
		}
		public override string ModeCaption
		{
			get
			{
				return Settings.GetString(@"Title_Welcome");
			}
		}
		public override string ModeDescription
		{
			get
			{
				// Falls back to an empty string when there is no container or no current node, so
				// callers never get null.
				if (MainContainer != null && MainContainer.CurrentNode != null)
					return MainContainer.CurrentNode.Text;
				else
					return string.Empty;
			}
		}
		public override int ModeImageIndex
		{
			get
			{
				// The number is an index into an image list held elsewhere.
				return 10;
			}
		}
		public override bool ConnectionNeed
		{
			get
			{
				return false;
			}
		}

		public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
		{
			m_reader = reader;
		}
		#endregion

		private void m_lnkInstall_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// With no container attached, the click is ignored.
			if (MainContainer != null)
				MainContainer.ExecuteAction(ActionCode.AgentInstall);
		}

		private void m_lnkStart_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (MainContainer == null)
				return;
			MainContainer.ExecuteAction(ActionCode.ReadLog);
		}

		private void m_lblWelcomeText_Resize(object sender, System.EventArgs e)
		{
			// Keeps the panel exactly as tall as the label's bottom edge. A label at Top 40 that
			// grows to Height 60 makes the panel 100 high.
			m_pnlWelcome.Height = m_lblWelcomeText.Top + m_lblWelcomeText.Height;
		}

		private void m_lblNoteText_Resize(object sender, System.EventArgs e)
		{
			// Same sizing rule as the welcome panel: the note panel ends where its text ends.
			m_pnlInfo.Height = m_lblNoteText.Top + m_lblNoteText.Height;
		}
	}
}
