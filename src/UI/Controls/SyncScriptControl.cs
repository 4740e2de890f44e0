/*
 * Shows a script read-only in a control that fills this one, preferring a syntax editor with SQL
 * highlighting, outlining and no word wrap. If any step of setting up that editor throws, a
 * borderless read-only RichTextBox without word wrap is used instead. Text reads and writes
 * whichever of the two exists, and returns an empty string when neither does.
 */
using System.Windows.Forms;

using Quest.LogReader.SqlServer.UI.Components.SyntaxEditor;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Summary description for SyncScriptControl.
	/// </summary>
	public class SyncScriptControl : UserControl
	{
		#region Data Members
		private System.ComponentModel.Container components = null;
		private Components.SyntaxEditor.SyntaxEditorAdv m_editor;
		private RichTextBox m_alter;
		#endregion

		/// <summary>
		/// Initializes a new instance of the SyncScriptControl class.
		/// </summary>
		public SyncScriptControl()
		{
			InitializeComponent();

			try
			{
				m_editor = new Components.SyntaxEditor.SyntaxEditorAdv();
				this.Controls.Add(m_editor);

				m_editor.Dock = DockStyle.Fill;

				m_editor.SetSettings(SyntaxEditorAdv.Settings.ReadOnly 
					| SyntaxEditorAdv.Settings.AutoOutlining
					| SyntaxEditorAdv.Settings.IndicatorMarginOff);
				m_editor.WordWrap = ActiproSoftware.SyntaxEditor.WordWrapType.None;
				m_editor.SetSyntaxLanguage(SyntaxLanguages.Language.SQL, true);
			}
			catch
			{
				// Clearing the field routes Text to the fallback box, even if the editor was
				// already created and added to Controls before the failure.
				m_editor = null;
				m_alter = new RichTextBox();
				this.Controls.Add(m_alter);

				m_alter.Dock = DockStyle.Fill;
				m_alter.ReadOnly = true;
				m_alter.WordWrap = false;
				m_alter.BorderStyle = BorderStyle.None;
			}
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncScriptControl));
			this.SuspendLayout();
			// 
			// SyncScriptControl
			// 
			this.Name = "SyncScriptControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Текст сценария
		/// </summary>
		public string Text
		{
			get
			{
				if (m_editor != null)
				{
					return m_editor.Text;
				}
				if (m_alter != null)
				{
					return m_alter.Text;
				}
				return string.Empty;
			}
			set
			{
				if (m_editor != null)
				{
					m_editor.Text = value;
				}
				else if(m_alter != null)
				{
					m_alter.Text = value;
				}
			}
		}
		#endregion
	}
}
