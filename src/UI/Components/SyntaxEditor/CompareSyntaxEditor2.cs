using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// Two script editors side by side. Compare marks the lines that differ: lines that stand
	/// against other lines get the modification colours, lines with no counterpart the highlight
	/// colours.
	/// </summary>
	public class CompareSyntaxEditor2 : UserControl, ISupportInitialize
	{
		private SplitContainer m_split;
		private SyntaxEditorWHeader2 m_left;
		private SyntaxEditorWHeader2 m_right;
		private Color m_highlightBackColor = Color.SkyBlue;
		private Color m_highlightForeColor = Color.Black;
		private Color m_modificationBackColor = Color.PowderBlue;
		private Color m_modificationForeColor = Color.Black;

		public CompareSyntaxEditor2()
		{
			m_split = new SplitContainer();
			m_split.Dock = DockStyle.Fill;
			m_left = new SyntaxEditorWHeader2();
			m_left.Dock = DockStyle.Fill;
			m_right = new SyntaxEditorWHeader2();
			m_right.Dock = DockStyle.Fill;
			m_split.Panel1.Controls.Add(m_left);
			m_split.Panel2.Controls.Add(m_right);
			Controls.Add(m_split);
			// Both scripts keep half of the width.
			m_split.SizeChanged += delegate
			{
				if (m_split.Width > m_split.Panel1MinSize + m_split.Panel2MinSize + m_split.SplitterWidth)
					m_split.SplitterDistance = (m_split.Width - m_split.SplitterWidth) / 2;
			};
		}

		[Browsable(false)]
		public SyntaxEditorAdv SyntaxEditor1
		{
			get { return m_left.SyntaxEditor; }
		}

		[Browsable(false)]
		public SyntaxEditorAdv SyntaxEditor2
		{
			get { return m_right.SyntaxEditor; }
		}

		public string LeftHeaderText
		{
			get { return m_left.HeaderText; }
			set { m_left.HeaderText = value; }
		}

		public string RightHeaderText
		{
			get { return m_right.HeaderText; }
			set { m_right.HeaderText = value; }
		}

		[DefaultValue(false)]
		public bool InProgress
		{
			get { return m_left.InProgress; }
			set { m_left.InProgress = value; m_right.InProgress = value; }
		}

		public Color HighlightBackColor
		{
			get { return m_highlightBackColor; }
			set { m_highlightBackColor = value; }
		}

		public Color HighlightForeColor
		{
			get { return m_highlightForeColor; }
			set { m_highlightForeColor = value; }
		}

		public Color HighlightModificationBackColor
		{
			get { return m_modificationBackColor; }
			set { m_modificationBackColor = value; }
		}

		public Color HighlightModificationForeColor
		{
			get { return m_modificationForeColor; }
			set { m_modificationForeColor = value; }
		}

		/// <summary>
		/// Matches the lines of both texts by their longest common subsequence and colours the
		/// rest.
		/// </summary>
		public void Compare()
		{
			SyntaxEditorAdv left = SyntaxEditor1;
			SyntaxEditorAdv right = SyntaxEditor2;
			left.Highlight();
			right.Highlight();
			string[] a = left.Lines;
			string[] b = right.Lines;
			int[,] lcs = new int[a.Length + 1, b.Length + 1];
			for (int i = a.Length - 1; i >= 0; i--)
				for (int j = b.Length - 1; j >= 0; j--)
					lcs[i, j] = (a[i].Trim() == b[j].Trim()) ? lcs[i + 1, j + 1] + 1 : System.Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

			int x = 0, y = 0;
			while (x < a.Length || y < b.Length)
			{
				// A run of unmatched lines on each side, up to the next common line.
				int x0 = x, y0 = y;
				while (x < a.Length || y < b.Length)
				{
					if (x < a.Length && y < b.Length && a[x].Trim() == b[y].Trim())
						break;
					if (y >= b.Length || (x < a.Length && lcs[x + 1, y] >= lcs[x, y + 1]))
						x++;
					else
						y++;
				}
				markRun(left, x0, x, y - y0);
				markRun(right, y0, y, x - x0);
				if (x < a.Length && y < b.Length)
				{
					x++;
					y++;
				}
			}
		}

		/// <summary>
		/// The first lines of a run, as many as the other side has, are modified; the rest have no
		/// counterpart.
		/// </summary>
		private void markRun(SyntaxEditorAdv editor, int from, int to, int otherCount)
		{
			int modifiedEnd = System.Math.Min(to, from + otherCount);
			editor.HighlightLines(from, modifiedEnd - 1, m_modificationForeColor, m_modificationBackColor);
			editor.HighlightLines(modifiedEnd, to - 1, m_highlightForeColor, m_highlightBackColor);
		}

		void ISupportInitialize.BeginInit() { }

		void ISupportInitialize.EndInit() { }
	}
}
