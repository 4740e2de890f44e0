/*
 * Shows a dim grey message label on a white panel with an edge and no border. The message comes
 * from a localized string at construction, and Text replaces it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Summary description for UnderConstraintControl.
	/// </summary>
	public class UnderConstraintControl : UserControl
	{
		#region Designer Members
		private Components.ExtensionPanel m_panelMain;
		private Label m_text;
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public UnderConstraintControl()
		{
			InitializeComponent();

			// Set after InitializeComponent so the localized string replaces whatever text the
			// resources gave the label.
			m_text.Text = Settings.GetString("Info_ModeUnderConstaraint");
		}

		#region Public Properties
		/// <summary>
		/// Текст, который будет отображаться на данной закладке
		/// </summary>
		public override string Text
		{
			// Text maps to the label rather than the control's own text, so setting it changes the
			// visible message.
			get { return m_text.Text; }
			set { m_text.Text = value; }
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnderConstraintControl));
			this.m_panelMain = new Components.ExtensionPanel();
			this.m_text = new Label();
			this.m_panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panelMain
			// 
			this.m_panelMain.BackColor = Color.White;
			this.m_panelMain.Controls.Add(this.m_text);
			resources.ApplyResources(this.m_panelMain, "m_panelMain");
			this.m_panelMain.Name = "m_panelMain";
			this.m_panelMain.ShowBorder = false;
			this.m_panelMain.ShowEdge = true;
			// 
			// m_text
			// 
			this.m_text.BackColor = Color.Transparent;
			resources.ApplyResources(this.m_text, "m_text");
			this.m_text.ForeColor = Color.DimGray;
			this.m_text.Name = "m_text";
			// 
			// UnderConstraintControl
			// 
			this.BackColor = Color.White;
			this.Controls.Add(this.m_panelMain);
			this.Name = "UnderConstraintControl";
			resources.ApplyResources(this, "$this");
			this.m_panelMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Вызывается при изменении родителя
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
		}
		#endregion
	}
}
