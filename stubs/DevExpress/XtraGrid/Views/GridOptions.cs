// Stand-in for the DevExpress library (namespace DevExpress.XtraGrid.Views.Grid), written from the program's use of it.
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Grid
{
	public enum DrawFocusRectStyle { None, CellFocus, RowFocus }

	public class GridOptionsView
	{
		public GridOptionsView()
		{
			ShowGroupPanel = true;
			ShowIndicator = true;
			ShowColumnHeaders = true;
			ShowDetailButtons = true;
			ColumnAutoWidth = true;
		}

		private bool m_showGroupPanel;

		/// <summary>Raised when the group panel is shown or hidden.</summary>
		internal event System.EventHandler GroupPanelChanged;

		public bool ShowGroupPanel
		{
			get { return m_showGroupPanel; }
			// Only this option tells the view at once (GridView shows or hides the group panel
			// through this event); the other options here take effect only when the view next lays
			// out, refreshes or repaints, while DevExpress applies any option change right away.
			set { m_showGroupPanel = value; if (GroupPanelChanged != null) GroupPanelChanged(this, System.EventArgs.Empty); }
		}
		public bool ShowGroupedColumns { get; set; }
		public bool ShowIndicator { get; set; }
		public bool ShowColumnHeaders { get; set; }
		public bool ShowDetailButtons { get; set; }
		public bool EnableAppearanceEvenRow { get; set; }
		public bool EnableAppearanceOddRow { get; set; }
		public DefaultBoolean ShowHorizontalLines { get; set; }
		public DefaultBoolean ShowVerticalLines { get; set; }
		public bool ColumnAutoWidth { get; set; }
		public bool RowAutoHeight { get; set; }
		public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
	}

	public class GridOptionsBehavior
	{
		public GridOptionsBehavior()
		{
			Editable = true;
			AutoSelectAllInEditor = true;
			AutoUpdateTotalSummary = true;
		}

		public bool Editable { get; set; }
		public bool AutoSelectAllInEditor { get; set; }
		public bool AutoUpdateTotalSummary { get; set; }
	}

	public class GridOptionsCustomization
	{
		public GridOptionsCustomization()
		{
			AllowFilter = true;
			AllowGroup = true;
			AllowSort = true;
			ShowBandsInCustomizationForm = true;
		}

		public bool AllowFilter { get; set; }
		public bool AllowGroup { get; set; }
		public bool AllowSort { get; set; }
		public bool ShowBandsInCustomizationForm { get; set; }
	}

	public class GridOptionsFilter
	{
		public GridOptionsFilter()
		{
			AllowColumnMRUFilterList = true;
			AllowFilterEditor = true;
			AllowMRUFilterList = true;
		}

		public bool AllowColumnMRUFilterList { get; set; }
		public bool AllowFilterEditor { get; set; }
		public bool AllowMRUFilterList { get; set; }
	}

	public class GridOptionsMenu
	{
		public GridOptionsMenu()
		{
			EnableColumnMenu = true;
			EnableFooterMenu = true;
			EnableGroupPanelMenu = true;
		}

		public bool EnableColumnMenu { get; set; }
		public bool EnableFooterMenu { get; set; }
		public bool EnableGroupPanelMenu { get; set; }
	}

	public class GridOptionsNavigation
	{
		/// <summary>
		/// Defaults to false here; in DevExpress UseTabKey defaults to true.
		/// </summary>
		public bool UseTabKey { get; set; }
	}

	public class GridOptionsSelection
	{
		public GridOptionsSelection()
		{
			EnableAppearanceFocusedCell = true;
			EnableAppearanceFocusedRow = true;
			EnableAppearanceHideSelection = true;
		}

		public bool EnableAppearanceFocusedCell { get; set; }
		public bool EnableAppearanceFocusedRow { get; set; }
		public bool EnableAppearanceHideSelection { get; set; }
		public bool MultiSelect { get; set; }
	}

	public class GridOptionsPrint
	{
		public GridOptionsPrint()
		{
			PrintHeader = true;
		}

		public bool PrintHeader { get; set; }
	}

	/// <summary>The appearances of a grid view's elements, with the system colours as defaults.</summary>
	public class GridViewAppearances : BaseAppearanceCollection
	{
		/// <summary>
		/// The colours are set once and never follow the look and feel; DevExpress takes these
		/// defaults from the active skin or paint style instead.
		/// </summary>
		public GridViewAppearances()
		{
			Row = Create();
			EvenRow = Create();
			OddRow = Create();
			FocusedRow = Create();
			FocusedRow.BackColor = SystemColors.Highlight;
			FocusedRow.ForeColor = SystemColors.HighlightText;
			SelectedRow = Create();
			SelectedRow.BackColor = SystemColors.Highlight;
			SelectedRow.ForeColor = SystemColors.HighlightText;
			HideSelectionRow = Create();
			HideSelectionRow.BackColor = SystemColors.InactiveCaption;
			HideSelectionRow.ForeColor = SystemColors.InactiveCaptionText;
			FocusedCell = Create();
			HeaderPanel = Create();
			HeaderPanel.BackColor = SystemColors.Control;
			HeaderPanel.ForeColor = SystemColors.ControlText;
			HeaderPanel.BorderColor = SystemColors.ControlDark;
			GroupPanel = Create();
			GroupPanel.BackColor = SystemColors.ControlDark;
			DetailTip = Create();
			VertLine = Create();
			VertLine.ForeColor = SystemColors.ControlDark;
			HorzLine = Create();
			HorzLine.ForeColor = SystemColors.ControlDark;
		}

		public AppearanceObject Row { get; private set; }
		public AppearanceObject EvenRow { get; private set; }
		public AppearanceObject OddRow { get; private set; }
		public AppearanceObject FocusedRow { get; private set; }
		public AppearanceObject SelectedRow { get; private set; }
		public AppearanceObject HideSelectionRow { get; private set; }
		public AppearanceObject FocusedCell { get; private set; }
		public AppearanceObject HeaderPanel { get; private set; }
		public AppearanceObject GroupPanel { get; private set; }
		public AppearanceObject DetailTip { get; private set; }
		public AppearanceObject VertLine { get; private set; }
		public AppearanceObject HorzLine { get; private set; }
	}
}
