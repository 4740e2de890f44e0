/*
 * Draws a 3D pie of created, altered and dropped object counts, built the same way as the
 * row-change chart. After InitializeComponent creates series "Data" with sample points, the
 * constructor replaces them with three zero points. Their arguments are the Serie_Create,
 * Serie_Alter and Serie_Drop strings, held in the m_insert, m_update and m_delete fields. SetData
 * fills the points by position, and the draw handler colors them by argument.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using DevExpress.XtraReports.UI;
using DevExpress.XtraCharts;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Modes.AnalisysControls
{
	/// <summary>
	/// Pie chart of created, altered and dropped objects.
	/// </summary>
	public class ChartObjectsControl : System.Windows.Forms.UserControl
	{
		#region / Variables /

        private DevExpress.XtraCharts.ChartControl m_chart;
        private System.ComponentModel.Container components = null;
        private string m_insert = Settings.GetString("Serie_Create");
        private string m_update = Settings.GetString("Serie_Alter");
        private string m_delete = Settings.GetString("Serie_Drop");
        #endregion

		#region / Constructor/Destructor /
		public ChartObjectsControl()
		{
			InitializeComponent();
            // chart
            m_chart.Legend.BackColor = Settings.LegendaBackColor;
            m_chart.Series["Data"].Points.Clear();
            // The add order fixes the index SetData uses: create at 0, alter at 1, drop at 2.
            m_chart.Series["Data"].Points.Add(new SeriesPoint(m_insert, new double[] { 0.0d }));
            m_chart.Series["Data"].Points.Add(new SeriesPoint(m_update, new double[] { 0.0d }));
            m_chart.Series["Data"].Points.Add(new SeriesPoint(m_delete, new double[] { 0.0d }));
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region / Designer generated code / 
		private void InitializeComponent()
		{
            this.m_chart = new DevExpress.XtraCharts.ChartControl();
            DevExpress.XtraCharts.SimpleDiagram3D simpleDiagram3d1 = new DevExpress.XtraCharts.SimpleDiagram3D();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartObjectsControl));
            DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series();
            DevExpress.XtraCharts.PiePointOptions piePointOptions1 = new DevExpress.XtraCharts.PiePointOptions();
            DevExpress.XtraCharts.Pie3DSeriesLabel pie3DSeriesLabel1 = new DevExpress.XtraCharts.Pie3DSeriesLabel();
            DevExpress.XtraCharts.Pie3DSeriesView pie3DSeriesView1 = new DevExpress.XtraCharts.Pie3DSeriesView();
            DevExpress.XtraCharts.SeriesPoint seriesPoint1 = new DevExpress.XtraCharts.SeriesPoint("Insertions", new object[] {((object)(50))});
            DevExpress.XtraCharts.SeriesPoint seriesPoint2 = new DevExpress.XtraCharts.SeriesPoint("Modifications", new object[] {((object)(100))});
            DevExpress.XtraCharts.SeriesPoint seriesPoint3 = new DevExpress.XtraCharts.SeriesPoint("Deletions", new object[] {((object)(50))});
            DevExpress.XtraCharts.Pie3DSeriesView pie3DSeriesView2 = new DevExpress.XtraCharts.Pie3DSeriesView();
            ((System.ComponentModel.ISupportInitialize)(this.m_chart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(simpleDiagram3d1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(series1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesView2)).BeginInit();
            this.SuspendLayout();
            // 
            // m_chart
            // 
            this.m_chart.Border.Visible = false;
            simpleDiagram3d1.RotationMatrixSerializable = "1;0;0;0;0;0.5;-0.866025403784439;0;0;0.866025403784439;0.5;0;0;0;0;1";
            this.m_chart.Diagram = simpleDiagram3d1;
            resources.ApplyResources(this.m_chart, "m_chart");
            this.m_chart.Legend.AlignmentHorizontal = DevExpress.XtraCharts.LegendAlignmentHorizontal.Left;
            this.m_chart.Legend.AlignmentVertical = DevExpress.XtraCharts.LegendAlignmentVertical.Bottom;
            this.m_chart.Legend.Direction = DevExpress.XtraCharts.LegendDirection.LeftToRight;
            this.m_chart.Name = "m_chart";
            piePointOptions1.HiddenSerializableString = "to be serialized";
            piePointOptions1.PercentOptions.ValueAsPercent = false;
            piePointOptions1.PointView = DevExpress.XtraCharts.PointView.ArgumentAndValues;
            piePointOptions1.ValueNumericOptions.Precision = 0;
            series1.PointOptions = piePointOptions1;
            series1.PointOptionsTypeName = "PiePointOptions";
            pie3DSeriesLabel1.HiddenSerializableString = "to be serialized";
            pie3DSeriesLabel1.Visible = false;
            series1.Label = pie3DSeriesLabel1;
            series1.View = pie3DSeriesView1;
            series1.Name = "Data";
            series1.Points.AddRange(new DevExpress.XtraCharts.SeriesPoint[] {
            seriesPoint1,
            seriesPoint2,
            seriesPoint3});
            this.m_chart.Series.AddRange(new DevExpress.XtraCharts.Series[] {
            series1});
            this.m_chart.SeriesTemplate.PointOptionsTypeName = "PiePointOptions";
            this.m_chart.SeriesTemplate.View = pie3DSeriesView2;
            this.m_chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.m_chart_CustomDrawSeriesPoint);
            // 
            // ChartObjectsControl
            // 
            this.Controls.Add(this.m_chart);
            resources.ApplyResources(this, "$this");
            this.Name = "ChartObjectsControl";
            ((System.ComponentModel.ISupportInitialize)(simpleDiagram3d1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(series1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesView2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chart)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        #region / Public Methods /
        public void SetData(int insert, int update, int delete)
        {
            // The try/finally pairs BeginUpdate with EndUpdate, so the points are not left in
            // update mode after an exception. Example: SetData(4, 9, 1) puts 4 on the create
            // slice, 9 on alter and 1 on drop.
            m_chart.Series[0].Points.BeginUpdate();
            try
            {
                m_chart.Series["Data"].Points[0].Values[0] = insert;
                m_chart.Series["Data"].Points[1].Values[0] = update;
                m_chart.Series["Data"].Points[2].Values[0] = delete;
            }
            finally
            {
                m_chart.Series[0].Points.EndUpdate();
            }
        }
        #endregion

        #region / Events /
        private void m_chart_CustomDrawSeriesPoint(object sender, DevExpress.XtraCharts.CustomDrawSeriesPointEventArgs e)
        {
            // Create is drawn yellow, alter green and drop blue. An argument matching none of the
            // fields keeps the series color.
            if (e.SeriesPoint.Argument == m_insert)
                e.SeriesDrawOptions.Color = Settings.ChartColors.yellow;
            else if (e.SeriesPoint.Argument == m_update)
                e.SeriesDrawOptions.Color = Settings.ChartColors.green;
            else if (e.SeriesPoint.Argument == m_delete)
                e.SeriesDrawOptions.Color = Settings.ChartColors.blue;
        }
        #endregion
    }

}
