// Stand-in for the DevExpress library (namespaces DevExpress.Utils, DevExpress.Data, DevExpress.LookAndFeel),
// written from the program's use of it.
using System.Drawing;

namespace DevExpress.Utils
{
	public enum DefaultBoolean { Default, True, False }

	public enum FormatType { None, Numeric, DateTime, Custom }

	public enum HorzAlignment { Default, Near, Center, Far }

	public enum VertAlignment { Default, Top, Center, Bottom }

	public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
}

namespace DevExpress.Data
{
	public enum ColumnSortOrder { None, Ascending, Descending }

	public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.LookAndFeel
{
	public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

	/// <summary>Look-and-feel settings of a control; the stand-in keeps them for the control's painting.</summary>
	public class UserLookAndFeel
	{
		private LookAndFeelStyle m_style = LookAndFeelStyle.Flat;
		private bool m_useDefault = true;
		private bool m_useXPTheme = true;

		public LookAndFeelStyle Style
		{
			get { return m_style; }
			set { m_style = value; m_useDefault = false; }
		}

		public bool UseDefaultLookAndFeel
		{
			get { return m_useDefault; }
			set { m_useDefault = value; }
		}

		public bool UseWindowsXPTheme
		{
			get { return m_useXPTheme; }
			set { m_useXPTheme = value; }
		}

		/// <summary>Border style of a WinForms control that matches these settings.</summary>
		public System.Windows.Forms.FlatStyle FlatStyle
		{
			get
			{
				if (m_useDefault || m_useXPTheme) return System.Windows.Forms.FlatStyle.Standard;
				return m_style == LookAndFeelStyle.Style3D ? System.Windows.Forms.FlatStyle.Standard : System.Windows.Forms.FlatStyle.Flat;
			}
		}
	}
}
