using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// Languages the script editors can highlight.
	/// </summary>
	public class SyntaxLanguages
	{
		public enum Language
		{
			None,
			SQL
		}
	}

	/// <summary>
	/// Script editor on a rich text box: holds and shows script text in a fixed-width font and
	/// colours SQL keywords, strings and comments when the SQL language is set.
	/// </summary>
	public class SyntaxEditorAdv : RichTextBox
	{
		/// <summary>
		/// Editor options, combined as flags. This editor has no outlining and no indicator margin,
		/// so only ReadOnly changes its behaviour.
		/// </summary>
		[Flags]
		public enum Settings
		{
			None = 0,
			ReadOnly = 1,
			AutoOutlining = 2,
			IndicatorMarginOff = 4
		}

		private static readonly Regex s_sqlTokens = new Regex(
			@"(?<comment>--[^\r\n]*|/\*.*?\*/)|(?<string>N?'(?:[^']|'')*')|(?<keyword>\b(?:ADD|ALTER|AND|AS|ASC|BEGIN|BETWEEN|BY|CASE|CHECK|CLUSTERED|COLUMN|COMMIT|CONSTRAINT|CREATE|DEFAULT|DELETE|DESC|DISTINCT|DROP|ELSE|END|EXEC|EXECUTE|EXISTS|FOREIGN|FROM|FUNCTION|GO|GRANT|GROUP|HAVING|IDENTITY|IF|IN|INDEX|INNER|INSERT|INTO|IS|JOIN|KEY|LEFT|LIKE|NONCLUSTERED|NOT|NULL|ON|OR|ORDER|OUTER|PRIMARY|PROCEDURE|REFERENCES|RETURN|RIGHT|ROLLBACK|SELECT|SET|TABLE|THEN|TOP|TRAN|TRANSACTION|TRIGGER|TRUNCATE|UNION|UNIQUE|UPDATE|VALUES|VIEW|WHEN|WHERE|WITH)\b)",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		private SyntaxLanguages.Language m_language = SyntaxLanguages.Language.None;

		public SyntaxEditorAdv()
		{
			Font = new Font(FontFamily.GenericMonospace, 9f);
			BorderStyle = BorderStyle.None;
			DetectUrls = false;
			base.WordWrap = false;
			ScrollBars = RichTextBoxScrollBars.Both;
		}

		/// <summary>
		/// Applies the options; options not given are switched off.
		/// </summary>
		public void SetSettings(Settings settings)
		{
			ReadOnly = (settings & Settings.ReadOnly) != 0;
			if (ReadOnly)
				BackColor = SystemColors.Window;
		}

		public new WordWrapType WordWrap
		{
			get { return base.WordWrap ? WordWrapType.Word : WordWrapType.None; }
			set { base.WordWrap = (value != WordWrapType.None); }
		}

		/// <summary>
		/// Sets the language; with refresh the current text is coloured again at once, otherwise
		/// from the next text on.
		/// </summary>
		public void SetSyntaxLanguage(SyntaxLanguages.Language language, bool refresh)
		{
			m_language = language;
			if (refresh)
				Highlight();
		}

		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				Highlight();
			}
		}

		/// <summary>
		/// Colours the whole text for the language; the selection is kept.
		/// </summary>
		public void Highlight()
		{
			int start = SelectionStart;
			int length = SelectionLength;
			SelectAll();
			SelectionColor = ForeColor;
			SelectionBackColor = BackColor;
			if (m_language == SyntaxLanguages.Language.SQL)
			{
				// Colours follow positions in the control's own text, whose line breaks are single.
				foreach (Match m in s_sqlTokens.Matches(base.Text))
				{
					Select(m.Index, m.Length);
					if (m.Groups["comment"].Success)
						SelectionColor = Color.Green;
					else if (m.Groups["string"].Success)
						SelectionColor = Color.Red;
					else
						SelectionColor = Color.Blue;
				}
			}
			Select(start, length);
		}

		/// <summary>
		/// Gives the lines from first to last (inclusive) the colours.
		/// </summary>
		public void HighlightLines(int first, int last, Color foreColor, Color backColor)
		{
			if (first > last || first >= Lines.Length)
				return;
			int start = GetFirstCharIndexFromLine(first);
			int end = (last + 1 < Lines.Length) ? GetFirstCharIndexFromLine(last + 1) : TextLength;
			Select(start, end - start);
			SelectionColor = foreColor;
			SelectionBackColor = backColor;
			Select(0, 0);
		}
	}
}
