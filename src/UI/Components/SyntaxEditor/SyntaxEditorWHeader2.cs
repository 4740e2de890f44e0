/*
 * Pairs a script editor with a bold header label above it, and shows or hides a wait indicator
 * over the editor through InProgress.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Controls;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// Script editor under a header line. While InProgress the wait indicator covers it.
	/// </summary>
	public class SyntaxEditorWHeader2 : UserControl
	{
		private Label m_lblHeader;
		private SyntaxEditorAdv m_editor;
		private bool m_inProgress = false;

		public SyntaxEditorWHeader2()
		{
			m_editor = new SyntaxEditorAdv();
			m_editor.Dock = DockStyle.Fill;
			m_lblHeader = new Label();
			m_lblHeader.Dock = DockStyle.Top;
			m_lblHeader.Height = 20;
			m_lblHeader.TextAlign = ContentAlignment.MiddleLeft;
			m_lblHeader.BackColor = SystemColors.ControlLight;
			m_lblHeader.Font = new Font(Font, FontStyle.Bold);
			// The editor is added before the header so WinForms docks the header first and the
			// fill-docked editor takes only the space below it; reversing the order lets the
			// editor run under the header.
			Controls.Add(m_editor);
			Controls.Add(m_lblHeader);
		}

		[DefaultValue("")]
		public string HeaderText
		{
			get { return m_lblHeader.Text; }
			set { m_lblHeader.Text = value; }
		}

		[Browsable(false)]
		public SyntaxEditorAdv SyntaxEditor
		{
			get { return m_editor; }
		}

		[DefaultValue(false)]
		public bool InProgress
		{
			get { return m_inProgress; }
			set
			{
				// Setting the current value again does nothing, so ShowWait and HideWait are only
				// called when the state actually flips.
				if (value == m_inProgress)
					return;
				m_inProgress = value;
				if (value)
					WaitControl.ShowWait(m_editor);
				else
					WaitControl.HideWait(m_editor);
			}
		}
	}
}
