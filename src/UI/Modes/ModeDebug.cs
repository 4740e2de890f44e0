/*
 * Defines two mode pages. ModeDebug is a grid with a table selector; a reset empties the selector.
 * ModeLoadAnalisysControl shows transaction-log statistics for an optional date range on a charts
 * tab and an objects tab. One StatisticInfo is filled either in full or by appending new records.
 * m_lastIndex counts the records already included, m_visible tracks whether the page is shown, and
 * m_changed holds back work that arrives while it is hidden until the next ShowControl.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Text;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.UI.Modes.AnalisysControls;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Components;

namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	/// Summary description for ModeDebug.
	/// </summary>
	public class ModeDebug : ModeControlBase
	{
		private DevExpress.XtraGrid.GridControl m_grid;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label m_lblTable;
		private System.Windows.Forms.ComboBox m_boxTable;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by ResetData, including when the reason is Dispose.
		/// </summary>
		private LogReaderSQL m_reader;

		public ModeDebug() {
			this.InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_grid = new DevExpress.XtraGrid.GridControl();
			this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeDebug));
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_lblTable = new System.Windows.Forms.Label();
			this.m_boxTable = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_grid
			// 
			resources.ApplyResources(this.m_grid, "m_grid");
			this.m_grid.EmbeddedNavigator.Name = "";
			this.m_grid.MainView = this.m_gridView;
			this.m_grid.Name = "m_grid";
			this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
																								  this.m_gridView});
			// 
			// m_gridView
			// 
			this.m_gridView.GridControl = this.m_grid;
			this.m_gridView.Name = "m_gridView";
			this.m_gridView.OptionsView.ColumnAutoWidth = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.m_lblTable);
			this.panel1.Controls.Add(this.m_boxTable);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// m_lblTable
			// 
			resources.ApplyResources(this.m_lblTable, "m_lblTable");
			this.m_lblTable.Name = "m_lblTable";
			// 
			// m_boxTable
			// 
			this.m_boxTable.FormattingEnabled = true;
			resources.ApplyResources(this.m_boxTable, "m_boxTable");
			this.m_boxTable.Name = "m_boxTable";
			this.m_boxTable.SelectedIndexChanged += new System.EventHandler(this.m_boxTable_SelectedIndexChanged);
			// 
			// ModeDebug
			// 
			this.Controls.Add(this.m_grid);
			this.Controls.Add(this.panel1);
			this.Name = "ModeDebug";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public override string ModeName {
			get { return "Debug"; }
		}
		public override string ModeCaption {
			get { return "Debug"; }
		}

		public override void ResetData(LogReaderSQL reader, ResetDataReason reason) {
			this.m_reader = reader;
			// On a Dispose reset, only the reader reference is stored. Otherwise the table list is
			// emptied, and with no reader the grid's data is detached as well.
			if (reason != ResetDataReason.Dispose) {
				if (reader != null) {
					m_boxTable.Items.Clear();
				} else {
					m_boxTable.Items.Clear();
					m_grid.DataSource = null;
				}
			}
		}

		private void m_boxTable_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Drops the previous table's columns whenever the selection changes.
			m_gridView.Columns.Clear();
		}
	}



	/// <summary>
	/// Summary description for ModeLoadAnalisysControl.
	/// </summary>
	public class ModeLoadAnalisysControl : Modes.ModeControlBase, IModeHandler
	{
		private Quest.LogReader.SqlServer.UI.Components.FlatTabControl m_tabAnalisys;
		private System.Windows.Forms.TabPage m_tabObjects;
		private System.Windows.Forms.Panel m_pnlPeriod;
		private System.Windows.Forms.Label m_lblFromDate;
		private DevExpress.XtraEditors.DateEdit m_boxFromDate;
		private System.Windows.Forms.Label m_lblToDate;
		private DevExpress.XtraEditors.DateEdit m_boxToDate;
		private AnalisysObjectsControl m_ctrlObjects;
		private System.Windows.Forms.Label m_lblDataLast;
		private System.Windows.Forms.Label m_lblDateFirst;
		private System.Windows.Forms.ImageList m_imageList;
		private System.Windows.Forms.TabPage m_tabCharts;
		private AnalisysChartControl m_ctrlCharts;
		private System.Windows.Forms.Label m_boxDateFirst;
		private System.Windows.Forms.Label m_boxDateLast;
		private Quest.LogReader.SqlServer.UI.Components.AdvancedButton m_btnRecalc;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private LogReaderSQL m_reader;
		/// <summary>
		/// A single instance that Clear, Copy and Append modify in place; both child views are
		/// given this same object.
		/// </summary>
		private StatisticInfo m_statistic = new StatisticInfo();
		/// <summary>
		/// True between ShowControl and HideControl. It decides whether a data change is processed
		/// now or deferred.
		/// </summary>
		private bool m_visible;
		/// <summary>
		/// Number of reader records already folded into m_statistic, used as the start index for
		/// recalcData. A value of 0 forces a full rebuild.
		/// </summary>
		private long m_lastIndex = 0;
		/// <summary>
		/// Starts true so the first ShowControl computes the statistic; it is set again whenever
		/// data changes while the page is hidden.
		/// </summary>
		private bool m_changed = true;

		public ModeLoadAnalisysControl() {
			InitializeComponent();
			ModeHelpPage = "/SQL_Server/Transaction_log_statistics.htm";
			
			// Runs after InitializeComponent, so the color schema overrides the designer's header
			// color.
			this.m_boxFromDate.Properties.AppearanceDropDownHeader.BackColor = Settings.ColorSchema.TitleActiveBackColor;
			this.m_boxToDate.Properties.AppearanceDropDownHeader.BackColor = Settings.ColorSchema.TitleActiveBackColor;
			// Both views start with an empty statistic and both date editors start unset.
			this.clearData(true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeLoadAnalisysControl));
			this.m_tabAnalisys = new Quest.LogReader.SqlServer.UI.Components.FlatTabControl();
			this.m_tabCharts = new System.Windows.Forms.TabPage();
			this.m_ctrlCharts = new Quest.LogReader.SqlServer.UI.Modes.AnalisysControls.AnalisysChartControl();
			this.m_tabObjects = new System.Windows.Forms.TabPage();
			this.m_ctrlObjects = new Quest.LogReader.SqlServer.UI.Modes.AnalisysControls.AnalisysObjectsControl();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.m_pnlPeriod = new System.Windows.Forms.Panel();
			this.m_btnRecalc = new Quest.LogReader.SqlServer.UI.Components.AdvancedButton();
			this.m_boxDateLast = new System.Windows.Forms.Label();
			this.m_boxDateFirst = new System.Windows.Forms.Label();
			this.m_lblDataLast = new System.Windows.Forms.Label();
			this.m_lblDateFirst = new System.Windows.Forms.Label();
			this.m_boxToDate = new DevExpress.XtraEditors.DateEdit();
			this.m_lblToDate = new System.Windows.Forms.Label();
			this.m_boxFromDate = new DevExpress.XtraEditors.DateEdit();
			this.m_lblFromDate = new System.Windows.Forms.Label();
			this.m_tabAnalisys.SuspendLayout();
			this.m_tabCharts.SuspendLayout();
			this.m_tabObjects.SuspendLayout();
			this.m_pnlPeriod.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_boxToDate.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_boxFromDate.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// m_tabAnalisys
			// 
			resources.ApplyResources(this.m_tabAnalisys, "m_tabAnalisys");
			this.m_tabAnalisys.Controls.Add(this.m_tabCharts);
			this.m_tabAnalisys.Controls.Add(this.m_tabObjects);
			this.m_tabAnalisys.ImageList = this.m_imageList;
			this.m_tabAnalisys.Name = "m_tabAnalisys";
			this.m_tabAnalisys.SelectedIndex = 0;
			this.m_tabAnalisys.SelectedIndexChanged += new System.EventHandler(this.m_tabAnalisys_SelectedIndexChanged);
			// 
			// m_tabCharts
			// 
			this.m_tabCharts.Controls.Add(this.m_ctrlCharts);
			resources.ApplyResources(this.m_tabCharts, "m_tabCharts");
			this.m_tabCharts.Name = "m_tabCharts";
			// 
			// m_ctrlCharts
			// 
			this.m_ctrlCharts.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.m_ctrlCharts, "m_ctrlCharts");
			this.m_ctrlCharts.Name = "m_ctrlCharts";
			// 
			// m_tabObjects
			// 
			this.m_tabObjects.Controls.Add(this.m_ctrlObjects);
			resources.ApplyResources(this.m_tabObjects, "m_tabObjects");
			this.m_tabObjects.Name = "m_tabObjects";
			// 
			// m_ctrlObjects
			// 
			this.m_ctrlObjects.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.m_ctrlObjects, "m_ctrlObjects");
			this.m_ctrlObjects.Name = "m_ctrlObjects";
			// 
			// m_imageList
			// 
			this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
			this.m_imageList.TransparentColor = System.Drawing.Color.Teal;
			this.m_imageList.Images.SetKeyName(0, "");
			this.m_imageList.Images.SetKeyName(1, "");
			// 
			// m_pnlPeriod
			// 
			this.m_pnlPeriod.BackColor = System.Drawing.SystemColors.Window;
			this.m_pnlPeriod.Controls.Add(this.m_btnRecalc);
			this.m_pnlPeriod.Controls.Add(this.m_boxDateLast);
			this.m_pnlPeriod.Controls.Add(this.m_boxDateFirst);
			this.m_pnlPeriod.Controls.Add(this.m_lblDataLast);
			this.m_pnlPeriod.Controls.Add(this.m_lblDateFirst);
			this.m_pnlPeriod.Controls.Add(this.m_boxToDate);
			this.m_pnlPeriod.Controls.Add(this.m_lblToDate);
			this.m_pnlPeriod.Controls.Add(this.m_boxFromDate);
			this.m_pnlPeriod.Controls.Add(this.m_lblFromDate);
			resources.ApplyResources(this.m_pnlPeriod, "m_pnlPeriod");
			this.m_pnlPeriod.Name = "m_pnlPeriod";
			// 
			// m_btnRecalc
			// 
			resources.ApplyResources(this.m_btnRecalc, "m_btnRecalc");
			this.m_btnRecalc.Name = "m_btnRecalc";
			this.m_btnRecalc.UseVisualStyleBackColor = true;
			this.m_btnRecalc.Click += new System.EventHandler(this.m_btnRecalc_Click);
			// 
			// m_boxDateLast
			// 
			resources.ApplyResources(this.m_boxDateLast, "m_boxDateLast");
			this.m_boxDateLast.Name = "m_boxDateLast";
			// 
			// m_boxDateFirst
			// 
			this.m_boxDateFirst.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			resources.ApplyResources(this.m_boxDateFirst, "m_boxDateFirst");
			this.m_boxDateFirst.Name = "m_boxDateFirst";
			// 
			// m_lblDataLast
			// 
			resources.ApplyResources(this.m_lblDataLast, "m_lblDataLast");
			this.m_lblDataLast.Name = "m_lblDataLast";
			// 
			// m_lblDateFirst
			// 
			resources.ApplyResources(this.m_lblDateFirst, "m_lblDateFirst");
			this.m_lblDateFirst.Name = "m_lblDateFirst";
			// 
			// m_boxToDate
			// 
			resources.ApplyResources(this.m_boxToDate, "m_boxToDate");
			this.m_boxToDate.Name = "m_boxToDate";
			this.m_boxToDate.Properties.AllowFocused = false;
			this.m_boxToDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_boxToDate.Properties.DisplayFormat.FormatString = "G";
			this.m_boxToDate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_boxToDate.Properties.EditFormat.FormatString = "G";
			this.m_boxToDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_boxToDate.Properties.Mask.EditMask = resources.GetString("m_boxToDate.Properties.Mask.EditMask");
			this.m_boxToDate.Properties.NullText = resources.GetString("m_boxToDate.Properties.NullText");
			this.m_boxToDate.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			// 
			// m_lblToDate
			// 
			resources.ApplyResources(this.m_lblToDate, "m_lblToDate");
			this.m_lblToDate.Name = "m_lblToDate";
			// 
			// m_boxFromDate
			// 
			resources.ApplyResources(this.m_boxFromDate, "m_boxFromDate");
			this.m_boxFromDate.Name = "m_boxFromDate";
			this.m_boxFromDate.Properties.AllowFocused = false;
			this.m_boxFromDate.Properties.AppearanceDropDownHeader.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.m_boxFromDate.Properties.AppearanceDropDownHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.m_boxFromDate.Properties.AppearanceDropDownHeader.Options.UseBackColor = true;
			this.m_boxFromDate.Properties.AppearanceDropDownHeader.Options.UseFont = true;
			this.m_boxFromDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_boxFromDate.Properties.DisplayFormat.FormatString = "G";
			this.m_boxFromDate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_boxFromDate.Properties.EditFormat.FormatString = "G";
			this.m_boxFromDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_boxFromDate.Properties.Mask.EditMask = resources.GetString("m_boxFromDate.Properties.Mask.EditMask");
			this.m_boxFromDate.Properties.NullText = resources.GetString("m_boxFromDate.Properties.NullText");
			this.m_boxFromDate.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.m_boxFromDate.Properties.ValidateOnEnterKey = true;
			// 
			// m_lblFromDate
			// 
			resources.ApplyResources(this.m_lblFromDate, "m_lblFromDate");
			this.m_lblFromDate.Name = "m_lblFromDate";
			// 
			// ModeLoadAnalisysControl
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.m_tabAnalisys);
			this.Controls.Add(this.m_pnlPeriod);
			this.Name = "ModeLoadAnalisysControl";
			resources.ApplyResources(this, "$this");
			this.m_tabAnalisys.ResumeLayout(false);
			this.m_tabCharts.ResumeLayout(false);
			this.m_tabObjects.ResumeLayout(false);
			this.m_pnlPeriod.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_boxToDate.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_boxFromDate.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Recalc statistic
		/// <summary>
		/// Exceptions are logged, not rethrown. The date editors and first/last labels are reset
		/// only when clearDates is true.
		/// </summary>
		private void clearData(bool clearDates) {
			try {
				m_statistic.Clear(clearDates);
				if (clearDates) {
					this.m_boxFromDate.EditValue = System.DBNull.Value;
					this.m_boxToDate.EditValue = System.DBNull.Value;
					this.m_boxDateFirst.Text = String.Empty;
					this.m_boxDateLast.Text = String.Empty;
				}
				m_ctrlObjects.ShowStatistic(m_statistic);
				m_ctrlCharts.ShowStatistic(m_statistic);
			} catch (Exception error) {
				Settings.WriteLog(error, false);
			}
		}
		/// <summary>
		/// A startIndex of 0 rebuilds everything for the chosen range. Any other value appends
		/// records from that index onward.
		/// </summary>
		private void recalcData(long startIndex) {
			if (m_reader == null) {
				this.clearData(true);
				return;
			}
			try {
				if (startIndex == 0) {
					// A MinValue first or last date from the records is shown as blank.
					if (m_reader.Records.FirstDate != DateTime.MinValue) {
						this.m_boxDateFirst.Text = m_reader.Records.FirstDate.ToString("G");
					} else {
						this.m_boxDateFirst.Text = String.Empty;
					}
					if (m_reader.Records.LastDate != System.DateTime.MinValue) {
						this.m_boxDateLast.Text = m_reader.Records.LastDate.ToString("G");
					} else {
						this.m_boxDateLast.Text = String.Empty;
					}
					// An editor whose DateTime is MinValue counts as unset, so that bound stays
					// open.
					DateTime dateFrom = System.DateTime.MinValue;
					DateTime dateTo = System.DateTime.MaxValue;
					if (this.m_boxFromDate.DateTime != System.DateTime.MinValue) {
						dateFrom = this.m_boxFromDate.DateTime;
					}
					if (this.m_boxToDate.DateTime != System.DateTime.MinValue) {
						dateTo = this.m_boxToDate.DateTime;
					}

					// With both bounds open, the reader's whole-log statistic is copied instead of
					// scanning records. Setting only From sends dateTo = MaxValue down the dialog
					// path.
					if (dateFrom == System.DateTime.MinValue && dateTo == System.DateTime.MaxValue) {
						m_statistic.Copy(m_reader.Statistic);
					} else {
						CalcStatisticForm dlg = new CalcStatisticForm();
						try {
							dlg.CalculateStatistic(this, m_statistic, m_reader, dateFrom, dateTo);
						} finally {
							// The dialog is disposed even if the calculation throws.
							dlg.Dispose();
						}
					}
				} else {
					showLoading(true);
					try {
						m_statistic.Append(m_reader, startIndex);
					} finally {
						// The wait indicator is removed even if Append throws.
						showLoading(false);
					}
				}
				m_ctrlCharts.ShowStatistic(m_statistic);
				m_ctrlObjects.ShowStatistic(m_statistic);
			} catch (Exception error) {
				// Keeps the date range and labels but empties the statistic shown in both views.
				this.clearData(false);
				this.showError(error.Message);
			}
		}
		#endregion
		#region ILogAnalisysControl Members
		public override string ModeName {
			get {
				return "Analisys";
			}
		}
		public override string ModeCaption {
			get {
				return Settings.GetString("Title_Statistics");
			}
		}
		public override string ReportTitle {
			get {
				if (m_reader != null) {
					// Caption and database name on separate lines when a reader is present.
					return String.Concat(ModeCaption, Environment.NewLine, this.m_reader.Database);
				} else {
					return base.ReportTitle;
				}
			}
		}
		public override int ModeImageIndex {
			get { return 2; }
		}
		public override bool ConnectionNeed {
			get { return true; }
		}
		#endregion
		#region ILogModeControl Members
		public override void ShowControl() {
			Settings.NotifyActivity("Actions", this.ModeName);

			if (ModesContainer != null) {
				ModesContainer.Refresh();
			} else {
				Refresh();
			}
			m_visible = true;
			// Example: with 500 records included and 650 now loaded, recalcData(500) appends 150
			// and m_lastIndex becomes 650. m_changed is cleared even if this throws.
			if (m_changed) {
				try {
					if (m_reader == null) {
						this.clearData(true);
						m_lastIndex = 0L;
					} else {
						recalcData(m_lastIndex);
						m_lastIndex = m_reader.Records.Count;
					}

				} catch (System.Exception error) {
					Settings.WriteLog(error, false);
				}
				m_changed = false;
			}
		}

		public override bool HideControl() {
			m_visible = false;
			// Also removes any wait indicator left showing; always returns true.
			showLoading(false);
			return true;
		}

		private void showLoading(bool show) {
			if (show) {
				WaitControl.ShowWait(this);
			} else {
				WaitControl.HideWait(this);
			}
		}

		private void showError(string error) {
		}
		#endregion
		#region ILogReaderModeHandler Members
		public override void ResetData(LogReaderSQL reader, ResetDataReason reason) {
			this.m_reader = reader;
			// On a Dispose reset, only the reader reference is stored.
			if (reason == ResetDataReason.Dispose) {
				return;
			}
			this.clearData(true);
			if (m_reader != null) {
				if (m_visible) {
					recalcData(0);
					m_lastIndex = m_reader.Records.Count;
				} else {
					// While hidden, the next ShowControl rebuilds from index 0.
					m_changed = true;
					m_lastIndex = 0;
				}
			}
		}
		public override void AppendData(long startIndex) {
			if (m_visible) {
				// Starts from m_lastIndex rather than the startIndex argument. While hidden, only
				// m_changed is set and the pending records are appended on the next show.
				recalcData(m_lastIndex);
				m_lastIndex = m_reader.Records.Count;
			}
			else {
				m_changed = true;
			}
		}

		public override void SuspendControl() {			
		}
		public override void ResumeControl() {
		}
		#endregion


		public override GridControl GetActiveGrid() {
			// Only the objects tab supplies a grid; the charts tab yields null.
			if (m_tabAnalisys.SelectedTab == this.m_tabObjects) {
				return m_ctrlObjects.GetActiveGrid();
			}
			return null;
		}

		private void m_tabAnalisys_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// GetActiveGrid depends on the selected tab, so OnActionsChanged is raised when the
			// tab changes.
			OnActionsChanged(EventArgs.Empty);
		}

		private void m_btnRecalc_Click(object sender, System.EventArgs e)
		{
			// Empties the statistic but keeps the chosen dates, then rebuilds in full for that
			// range.
			clearData(false);
			recalcData(0);
		}

	}
}
