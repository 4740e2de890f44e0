/*
 * Builds a landscape DevExpress report that prints tabular data, either from a GridControl's main
 * GridView or from a caller-supplied list with a caption-to-field column map. Each
 * InitializeReport overload sets the data source, replaces the designer's placeholder header and
 * detail cells with one cell per column scaled to the header row's width, and fills the footer
 * total. Before every document build, CreatePSDocument compares the printable width with the last
 * laid-out width and stretches or shifts anchored controls by the difference. Page setting changes
 * are saved to Settings and trigger a rebuild, and cell_Draw repaints some grid-mode cell values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Reports
{
    public class GridReport : XtraReport
    {
        public GridReport()
        {
            InitializeComponent();
            // The saved paper kind from Settings replaces the A4 set in InitializeComponent, and
            // the next line copies it to the report so both agree.
            PrintingSystem.PageSettings.PaperKind = Settings.PaperKind;
            PaperKind = PrintingSystem.PageSettings.PaperKind;
            // The logo label prints two text lines, the second being the application name from
            // Settings.
            m_picLogo.Lines = new[] {"Quest", Settings.AppName};
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridReport));
            this.Style1 = new DevExpress.XtraReports.UI.XRControlStyle();
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.m_tabDetail = new DevExpress.XtraReports.UI.XRTable();
            this.m_rowDetail = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell4 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell5 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell6 = new DevExpress.XtraReports.UI.XRTableCell();
            this.PageHeader = new DevExpress.XtraReports.UI.PageHeaderBand();
            this.M_lblFilter = new DevExpress.XtraReports.UI.XRLabel();
            this.m_lineHeader = new XRLine();
            this.m_tabHeader = new DevExpress.XtraReports.UI.XRTable();
            this.m_rowHeader = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell3 = new DevExpress.XtraReports.UI.XRTableCell();
            this.m_picLogo = new DevExpress.XtraReports.UI.XRLabel();
            this.m_lblReportName = new DevExpress.XtraReports.UI.XRLabel();
            this.PageFooter = new DevExpress.XtraReports.UI.PageFooterBand();
            this.m_lblPageInfo = new DevExpress.XtraReports.UI.XRPageInfo();
            this.m_lblDateInfo = new DevExpress.XtraReports.UI.XRPageInfo();
            this.m_lineFooter = new DevExpress.XtraReports.UI.XRLine();
            this.ReportFooter = new DevExpress.XtraReports.UI.ReportFooterBand();
            this.m_tabFooter = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow1 = new DevExpress.XtraReports.UI.XRTableRow();
            this.m_lblTotal = new DevExpress.XtraReports.UI.XRTableCell();
            this.m_boxTotal = new DevExpress.XtraReports.UI.XRTableCell();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabFooter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Style1
            // 
            this.Style1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(219)))), ((int)(((byte)(239)))), ((int)(((byte)(254)))));
            this.Style1.Name = "Style1";
            this.Style1.StyleUsing.UseBorderColor = false;
            this.Style1.StyleUsing.UseBorders = false;
            this.Style1.StyleUsing.UseBorderWidth = false;
            this.Style1.StyleUsing.UseFont = false;
            this.Style1.StyleUsing.UseForeColor = false;
            // 
            // Detail
            // 
            this.Detail.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
                                                                                        this.m_tabDetail});
            resources.ApplyResources(this.Detail, "Detail");
            this.Detail.Height = 25;
            this.Detail.Name = "Detail";
            this.Detail.ParentStyleUsing.UseFont = false;
            // 
            // m_tabDetail
            // 
            resources.ApplyResources(this.m_tabDetail, "m_tabDetail");
            this.m_tabDetail.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right)));
            this.m_tabDetail.Name = "m_tabDetail";
            this.m_tabDetail.OddStyleName = "Style1";
            this.m_tabDetail.ParentStyleUsing.UseBorderColor = false;
            this.m_tabDetail.ParentStyleUsing.UseBorders = false;
            this.m_tabDetail.ParentStyleUsing.UseFont = false;
            this.m_tabDetail.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
                                                                                          this.m_rowDetail});
            this.m_tabDetail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // m_rowDetail
            // 
            this.m_rowDetail.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
                                                                                            this.xrTableCell4,
                                                                                            this.xrTableCell5,
                                                                                            this.xrTableCell6});
            this.m_rowDetail.Name = "m_rowDetail";
            resources.ApplyResources(this.m_rowDetail, "m_rowDetail");
            // 
            // xrTableCell4
            // 
            this.xrTableCell4.CanShrink = true;
            resources.ApplyResources(this.xrTableCell4, "xrTableCell4");
            this.xrTableCell4.Name = "xrTableCell4";
            this.xrTableCell4.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.xrTableCell4.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // xrTableCell5
            // 
            this.xrTableCell5.CanShrink = true;
            resources.ApplyResources(this.xrTableCell5, "xrTableCell5");
            this.xrTableCell5.Name = "xrTableCell5";
            this.xrTableCell5.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.xrTableCell5.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // xrTableCell6
            // 
            this.xrTableCell6.CanShrink = true;
            resources.ApplyResources(this.xrTableCell6, "xrTableCell6");
            this.xrTableCell6.Name = "xrTableCell6";
            this.xrTableCell6.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.xrTableCell6.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // PageHeader
            // 
            this.PageHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
                                                                                             this.M_lblFilter,
                                                                                             this.m_lineHeader,
                                                                                             this.m_tabHeader,
                                                                                             this.m_picLogo,
                                                                                             this.m_lblReportName});
            this.PageHeader.Height = 94;
            this.PageHeader.Name = "PageHeader";
            // 
            // M_lblFilter
            // 
            resources.ApplyResources(this.M_lblFilter, "M_lblFilter");
            this.M_lblFilter.Multiline = true;
            this.M_lblFilter.Name = "M_lblFilter";
            this.M_lblFilter.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.M_lblFilter.ParentStyleUsing.UseFont = false;
            // 
            // m_lineHeader
            // 
            resources.ApplyResources(this.m_lineHeader, "m_lineHeader");
            this.m_lineHeader.Name = "m_lineHeader";
            this.m_lineHeader.ParentStyleUsing.UseForeColor = false;
            // 
            // m_tabHeader
            // 
            resources.ApplyResources(this.m_tabHeader, "m_tabHeader");
            this.m_tabHeader.Borders = ((DevExpress.XtraPrinting.BorderSide)((DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right)));
            this.m_tabHeader.Name = "m_tabHeader";
            this.m_tabHeader.ParentStyleUsing.UseBackColor = false;
            this.m_tabHeader.ParentStyleUsing.UseBorderColor = false;
            this.m_tabHeader.ParentStyleUsing.UseBorders = false;
            this.m_tabHeader.ParentStyleUsing.UseFont = false;
            this.m_tabHeader.ParentStyleUsing.UseForeColor = false;
            this.m_tabHeader.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
                                                                                          this.m_rowHeader});
            this.m_tabHeader.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            // 
            // m_rowHeader
            // 
            this.m_rowHeader.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
                                                                                            this.xrTableCell1,
                                                                                            this.xrTableCell2,
                                                                                            this.xrTableCell3});
            this.m_rowHeader.Name = "m_rowHeader";
            resources.ApplyResources(this.m_rowHeader, "m_rowHeader");
            // 
            // xrTableCell1
            // 
            this.xrTableCell1.CanShrink = true;
            resources.ApplyResources(this.xrTableCell1, "xrTableCell1");
            this.xrTableCell1.Name = "xrTableCell1";
            this.xrTableCell1.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.xrTableCell1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            // 
            // xrTableCell2
            // 
            this.xrTableCell2.CanShrink = true;
            resources.ApplyResources(this.xrTableCell2, "xrTableCell2");
            this.xrTableCell2.Name = "xrTableCell2";
            this.xrTableCell2.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.xrTableCell2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            // 
            // xrTableCell3
            // 
            this.xrTableCell3.CanShrink = true;
            resources.ApplyResources(this.xrTableCell3, "xrTableCell3");
            this.xrTableCell3.Name = "xrTableCell3";
            this.xrTableCell3.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.xrTableCell3.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            // 
            // m_picLogo
            // 
            resources.ApplyResources(this.m_picLogo, "m_picLogo");
            this.m_picLogo.Multiline = true;
            this.m_picLogo.Name = "m_picLogo";
            this.m_picLogo.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.m_picLogo.ParentStyleUsing.UseFont = false;
            this.m_picLogo.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopRight;
            // 
            // m_lblReportName
            // 
            this.m_lblReportName.CanShrink = true;
            resources.ApplyResources(this.m_lblReportName, "m_lblReportName");
            this.m_lblReportName.Name = "m_lblReportName";
            this.m_lblReportName.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.m_lblReportName.ParentStyleUsing.UseFont = false;
            // 
            // PageFooter
            // 
            this.PageFooter.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
                                                                                             this.m_lblPageInfo,
                                                                                             this.m_lblDateInfo,
                                                                                             this.m_lineFooter});
            this.PageFooter.Height = 43;
            this.PageFooter.Name = "PageFooter";
            // 
            // m_lblPageInfo
            // 
            resources.ApplyResources(this.m_lblPageInfo, "m_lblPageInfo");
            this.m_lblPageInfo.Name = "m_lblPageInfo";
            this.m_lblPageInfo.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.m_lblPageInfo.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopRight;
            // 
            // m_lblDateInfo
            // 
            resources.ApplyResources(this.m_lblDateInfo, "m_lblDateInfo");
            this.m_lblDateInfo.Name = "m_lblDateInfo";
            this.m_lblDateInfo.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.m_lblDateInfo.PageInfo = DevExpress.XtraPrinting.PageInfo.DateTime;
            // 
            // m_lineFooter
            // 
            resources.ApplyResources(this.m_lineFooter, "m_lineFooter");
            this.m_lineFooter.Name = "m_lineFooter";
            this.m_lineFooter.ParentStyleUsing.UseForeColor = false;
            // 
            // ReportFooter
            // 
            this.ReportFooter.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
                                                                                              this.m_tabFooter});
            this.ReportFooter.Height = 25;
            this.ReportFooter.Name = "ReportFooter";
            // 
            // m_tabFooter
            // 
            resources.ApplyResources(this.m_tabFooter, "m_tabFooter");
            this.m_tabFooter.Name = "m_tabFooter";
            this.m_tabFooter.ParentStyleUsing.UseBorders = false;
            this.m_tabFooter.ParentStyleUsing.UseFont = false;
            this.m_tabFooter.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
                                                                                          this.xrTableRow1});
            this.m_tabFooter.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // xrTableRow1
            // 
            this.xrTableRow1.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
                                                                                            this.m_lblTotal,
                                                                                            this.m_boxTotal});
            this.xrTableRow1.Name = "xrTableRow1";
            resources.ApplyResources(this.xrTableRow1, "xrTableRow1");
            // 
            // m_lblTotal
            // 
            this.m_lblTotal.CanShrink = true;
            resources.ApplyResources(this.m_lblTotal, "m_lblTotal");
            this.m_lblTotal.Name = "m_lblTotal";
            this.m_lblTotal.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.m_lblTotal.ParentStyleUsing.UseBorders = false;
            this.m_lblTotal.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopRight;
            // 
            // m_boxTotal
            // 
            this.m_boxTotal.CanShrink = true;
            resources.ApplyResources(this.m_boxTotal, "m_boxTotal");
            this.m_boxTotal.Name = "m_boxTotal";
            this.m_boxTotal.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            this.m_boxTotal.ParentStyleUsing.UseBorders = false;
            this.m_boxTotal.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopRight;
            // 
            // GridReport
            // 
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
                                                                         this.Detail,
                                                                         this.PageHeader,
                                                                         this.PageFooter,
                                                                         this.ReportFooter});
            this.Landscape = true;
            this.Margins = new System.Drawing.Printing.Margins(60, 60, 60, 60);
            this.PageHeight = 827;
            this.PageWidth = 1169;
            this.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.StyleSheet.AddRange(new DevExpress.XtraReports.UI.XRControlStyle[] {
                                                                                        this.Style1});
            ((System.ComponentModel.ISupportInitialize)(this.m_tabDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_tabFooter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }
        #region Private Members
        private DevExpress.XtraReports.UI.DetailBand Detail;
        private DevExpress.XtraReports.UI.PageHeaderBand PageHeader;
        private DevExpress.XtraReports.UI.PageFooterBand PageFooter;

        private DevExpress.XtraReports.UI.XRLabel m_lblReportName;
        private DevExpress.XtraReports.UI.XRLabel m_picLogo;
        private DevExpress.XtraReports.UI.XRTable m_tabHeader;
        private DevExpress.XtraReports.UI.XRTableRow m_rowHeader;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell1;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell2;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell3;
        private DevExpress.XtraReports.UI.XRLine m_lineHeader;
        private DevExpress.XtraReports.UI.XRLine m_lineFooter;

        private DevExpress.XtraReports.UI.XRTable m_tabDetail;
        private DevExpress.XtraReports.UI.XRTableRow m_rowDetail;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell4;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell5;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell6;
        private DevExpress.XtraReports.UI.XRPageInfo m_lblDateInfo;
        private DevExpress.XtraReports.UI.XRPageInfo m_lblPageInfo;
        private DevExpress.XtraReports.UI.ReportFooterBand ReportFooter;
        private DevExpress.XtraReports.UI.XRTable m_tabFooter;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow1;
        private DevExpress.XtraReports.UI.XRTableCell m_lblTotal;
        private DevExpress.XtraReports.UI.XRTableCell m_boxTotal;
        private XRControlStyle Style1;
        private XRLabel M_lblFilter;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Printable width the controls are currently laid out for, and the width of the page being
        /// built; zero in m_oldWidth means no document has been built yet.
        /// </summary>
        int m_oldWidth;
        int m_newWidth;
        #endregion
        #region Grid Mode
        public void InitializeReport(GridControl grid, string name)
        {
            // The cast requires the grid's MainView to be a GridView; any other view type throws
            // InvalidCastException.
            GridView view = (GridView)grid.MainView;
            PaperKind = Settings.PaperKind;
            // The first line of name is the title and any later lines form the filter label, e.g.
            // "Log\r\nUser=sa\r\nDB=x" gives title "Log" and filter "User=sa", newline, "DB=x".
            string[] nameDetails = name.Replace("\r", "").Split(new char[] { '\n' });
            this.m_lblReportName.Text = nameDetails[0];
            this.Name = nameDetails[0];
            this.M_lblFilter.Text = string.Empty;
            for (int i = 1; i < nameDetails.Length; i++)
            {
                if (i > 1)
                    this.M_lblFilter.Text += System.Environment.NewLine;
                this.M_lblFilter.Text += nameDetails[i];
            }
            ArrayList values = new ArrayList();
            // Data row handles run from 0 to DataRowCount - 1, so rows inside collapsed groups
            // reach the report and group rows are left out.
            for (int h = 0; h < view.DataRowCount; h++)
            {
                values.Add(view.GetRow(h));
            }


            // Set the report datasource.
            this.DataSource = values;
            // Layout is suspended while cells are replaced; the finally block ends initialization
            // even if building the columns throws.
            this.m_tabHeader.BeginInit();
            this.m_tabDetail.BeginInit();
            this.BeginInit();
            try
            {
                // The header and footer rules are sized to the header row so they span the same
                // width as the table.
                this.m_lineHeader.Width = this.m_rowHeader.Width;
                this.m_lineFooter.Width = this.m_rowHeader.Width;

                this.m_rowHeader.CanGrow = true;
                this.m_rowHeader.CanShrink = true;

                this.m_rowDetail.CanGrow = true;
                this.m_rowDetail.CanShrink = true;
                // Clearing drops the designer's three placeholder cells so only the generated
                // columns remain.
                this.m_rowHeader.Cells.Clear();
                this.m_rowDetail.Cells.Clear();
                int totalWidth = 0;

                // Only visible columns not fixed to the left count, using the same test the cell
                // loop uses, so the scaled cells fill the row width up to truncation.
                foreach (GridColumn col in view.VisibleColumns)
                {
                    if (col.VisibleIndex >= 0 && col.Fixed != FixedStyle.Left)
                        totalWidth += col.VisibleWidth;
                }
                // Scale factor from grid pixels to report width, e.g. row width 1049 and columns
                // of 300 and 200 give k 2.098 and cells 629 and 419, totalling 1048. With no
                // qualifying column k is infinite, but no cells are then added.
                double k = (double)this.m_rowHeader.Width / totalWidth;
                Point pt = new Point();
                {
                    foreach (GridColumn col in view.VisibleColumns)
                    {
                        if (col.VisibleIndex < 0 || col.Fixed == FixedStyle.Left)
                            continue;

                        XRTableCell header = new XRTableCell();

                        XRTableCell body = new XRTableCell();

                        header.Width = (int)(col.VisibleWidth * k);

                        body.Width = (int)(col.VisibleWidth * k);
                        // Only grid-mode body cells get the custom draw handler.
                        body.Draw += new DrawEventHandler(cell_Draw);

                        // Header and body cells share the same X, and pt advances by the truncated
                        // width so columns sit edge to edge.
                        header.Location = pt;
                        body.Location = pt;
                        pt.X += header.Width;

                        header.CanGrow = true;
                        header.CanShrink = true;
                        body.CanGrow = true;
                        body.CanShrink = true;


                        header.Text = col.Caption;
                        header.TextAlignment = TextAlignment.MiddleCenter;
                        AppearanceObjectEx style = col.AppearanceCell;
                        // Body text follows the grid column's horizontal alignment; any other
                        // value, such as Default, leaves the new cell's own alignment.
                        switch (style.HAlignment)
                        {
                            case DevExpress.Utils.HorzAlignment.Center:
                                body.TextAlignment = TextAlignment.TopCenter;
                                break;
                            case DevExpress.Utils.HorzAlignment.Far:
                                body.TextAlignment = TextAlignment.TopRight;
                                break;
                            case DevExpress.Utils.HorzAlignment.Near:
                                body.TextAlignment = TextAlignment.TopLeft;
                                break;
                        }
                        // A null data source makes the binding read the field from the report's
                        // DataSource.
                        XRBinding b = new XRBinding("Text", null, col.FieldName);

                        // The grid format is wrapped as a composite format, e.g. "n2" becomes
                        // "{0:n2}".
                        if (col.DisplayFormat.FormatString != string.Empty)
                            b.FormatString = "{0:" + col.DisplayFormat.FormatString + "}";

                        body.DataBindings.Add(b);

                        this.m_rowHeader.Cells.Add(header);
                        this.m_rowDetail.Cells.Add(body);
                    }
                    // The total is the fixed count of captured data rows, not a report summary.
                    m_boxTotal.Text = values.Count.ToString();
                }
            }
            finally
            {
                this.m_tabHeader.EndInit();
                this.m_tabDetail.EndInit();
                this.EndInit();
            }
        }
        #endregion
        #region Unbound Mode
        /// <summary>
        /// Builds a report to display data from a datasource.
        /// </summary>
        /// <param name="name">The name of the report</param>
        /// <param name="columns">Columns definition</param>
        /// <param name="datasource">The datasource containing the data of the report</param>
        public void InitializeReport(string name, Dictionary<string, string> columns, IList datasource)
        {
            //Set the report title
            string[] nameDetails = name.Replace("\r", "").Split(new char[] { '\n' });
            // The title takes the first line of name; any filter lines are not shown in this mode.
            this.m_lblReportName.Text = nameDetails[0];
            this.Name = nameDetails[0];
            // Set the report datasource.
            this.DataSource = datasource;

            this.m_tabHeader.BeginInit();
            this.m_tabDetail.BeginInit();
            this.BeginInit();
            try
            {
                this.m_lineHeader.Width = this.m_rowHeader.Width;
                this.m_lineFooter.Width = this.m_rowHeader.Width;

                this.m_rowHeader.CanGrow = true;
                this.m_rowHeader.CanShrink = true;

                this.m_rowDetail.CanGrow = true;
                this.m_rowDetail.CanShrink = true;
                this.m_rowHeader.Cells.Clear();
                this.m_rowDetail.Cells.Clear();
                // Every column adds the same 10 units, so each cell gets an equal share of the
                // row, e.g. four columns on a 1049 row give 262 each.
                int width = 0;
                foreach (KeyValuePair<string, string> item in columns)
                {
                    width += 10;
                }
                double i = (double)this.m_rowHeader.Width / width;
                // Create table headers and cells based on the data columns.
                Point pt = new Point();
                {
                    foreach (KeyValuePair<string, string> item in columns)
                    {
                        // Create a table cell.
                        XRTableCell header = new XRTableCell();
                        // Create a table cell.
                        XRTableCell body = new XRTableCell();

                        header.Width = (int)(10 * i);
                        body.Width = (int)(10 * i);

                        header.Location = pt;
                        body.Location = pt;
                        pt.X += header.Width;

                        header.CanGrow = true;
                        header.CanShrink = true;
                        body.CanGrow = true;
                        body.CanShrink = true;

                        // Display the column's caption in the header cell.
                        header.Text = item.Key;
                        header.TextAlignment = TextAlignment.MiddleCenter;
                        // Add a data binding to display data from the DataSource.

                        XRBinding b = new XRBinding("Text", null, item.Value);
                        body.DataBindings.Add(b);
                        //Add the cells to the corresponding row
                        this.m_rowHeader.Cells.Add(header);
                        this.m_rowDetail.Cells.Add(body);
                    }
                }
                // The total cell is bound to the first column with a non-empty field name, and the
                // loop stops after that one binding.
                foreach (KeyValuePair<string, string> item in columns)
                {
                    if (item.Value == "")
                        continue;
                    this.m_boxTotal.DataBindings.Add("Text", null, item.Value);
                    break;
                }
                // The Count summary counts that bound field's values rather than showing a fixed
                // number.
                m_boxTotal.Summary = new XRSummary();
                m_boxTotal.Summary.Func = SummaryFunc.Count;
                // A report running summary counts the rows on the whole report rather than on
                // each page.
                m_boxTotal.Summary.Running = SummaryRunning.Report;
            }
            finally
            {
                this.m_tabHeader.EndInit();
                this.m_tabDetail.EndInit();
                this.EndInit();
            }
        }

        #endregion
        #region Draw
        /// <summary>
        /// Paints over cells whose brick value is DateTime.MinValue with the cell's background,
        /// white when transparent, and draws LogCommandType values as their command names.
        /// </summary>
        private void cell_Draw(object sender, DrawEventArgs e)
        {
            if (e.Brick.TextValue is DateTime && (DateTime) e.Brick.TextValue == DateTime.MinValue)
                e.UniGraphics.FillRectangle(
                    new SolidBrush(e.Brick.BackColor == Color.Transparent ? Color.White : e.Brick.BackColor), e.Bounds);
            else if (e.Brick.TextValue is LogCommandType)
            {
                e.UniGraphics.FillRectangle(
                    new SolidBrush(e.Brick.BackColor == Color.Transparent ? Color.White : e.Brick.BackColor), e.Bounds);
                // The name is drawn in the brick's own font and fore color over the filled
                // background.
                e.UniGraphics.DrawString(LogCommandName.GetCommandName((LogCommandType) e.Brick.TextValue), e.Brick.Style.Font,
                                        new SolidBrush(e.Brick.Style.ForeColor), e.Bounds);
            }

        }
        #endregion
        #region Resize
        /// <summary>
        /// Left-and-right anchored controls stretch with the page width; right-only ones move with
        /// the right edge; left-only ones stay put.
        /// </summary>
        protected virtual void ResizeReport()
        {
            Anchor(this.m_lblReportName, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(M_lblFilter, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(m_picLogo, AnchorStyles.Right);
            Anchor(m_lineHeader, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(m_tabHeader, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(m_tabDetail, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(m_tabFooter, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(m_lineFooter, AnchorStyles.Left | AnchorStyles.Right);
            Anchor(m_lblDateInfo, AnchorStyles.Left);
            Anchor(m_lblPageInfo, AnchorStyles.Right);
        }

        /// <summary>
        /// Applies the width change to one control, e.g. old 1049 and new 700 shrink a stretched
        /// control by 349 or move a right-anchored one 349 left. Nothing changes when the widths
        /// are equal.
        /// </summary>
        protected void Anchor(XRControl control, AnchorStyles style)
        {
            if (m_oldWidth == m_newWidth)
                return;
            int left = control.Left;
            int width = control.Width;
            if(((style & AnchorStyles.Left) != 0) && ((style & AnchorStyles.Right) != 0)) {
                width += m_newWidth - m_oldWidth;
            } else if (((style & AnchorStyles.Left) == 0) && ((style & AnchorStyles.Right) != 0)) {
                left += m_newWidth - m_oldWidth;
            } else if((style & AnchorStyles.Left) != 0) {}
            control.Left = left;
            control.Width = width;
        }
        /// <summary>
        /// Runs before each document build and resizes the layout when the printable width has
        /// changed since the last build.
        /// </summary>
        [System.Obsolete("Use CreatePSDocument(PrintingSystem, Action0) overload.")]
        protected override DevExpress.XtraPrinting.Native.PSDocument CreatePSDocument(DevExpress.XtraPrinting.PrintingSystemBase ps, MethodInvoker afterBuildPages)
        {
            if (m_oldWidth == 0)
            {
                // 1049 is the designed printable width: page width 1169 less the 60 left and 60
                // right margins.
                this.m_oldWidth = 1049;
                this.m_newWidth = m_oldWidth;
            }
            else
            {
                // Printable width is the page width minus the left and right margins of the page
                // being built.
                this.m_newWidth = ps.PageBounds.Width - ps.PageMargins.Left - ps.PageMargins.Right;
                if (m_oldWidth != m_newWidth)
                {
                    ResizeReport();
                    // Recording the new width means the next build applies only the further
                    // difference, not the whole change again.
                    m_oldWidth = m_newWidth;
                }
            }
            // Removing before adding keeps a single subscription across repeated builds.
            ps.PageSettingsChanged -= new EventHandler(PrintingSystem_PageSettingsChanged);
            ps.PageSettingsChanged += new EventHandler(PrintingSystem_PageSettingsChanged);
            return base.CreatePSDocument(ps, afterBuildPages);
        }
        #endregion
        #region séléction option orientation papier
        /// <summary>
        /// Saves the chosen paper kind to Settings, copies paper, margins and orientation from the
        /// page settings to the report, then rebuilds, which re-enters CreatePSDocument to resize
        /// to the new width.
        /// </summary>
        private void PrintingSystem_PageSettingsChanged(object sender, EventArgs e)
        {
            Settings.PaperKind = PrintingSystem.PageSettings.PaperKind;
            Settings.SaveOptions();
            PaperKind = Settings.PaperKind;
            PaperName = PrintingSystem.PageSettings.PaperName;
            Margins = PrintingSystem.PageSettings.Margins;
            Landscape = PrintingSystem.PageSettings.Landscape;
            CreateDocument();
        }
        #endregion
    }
}
