/*
 * Shows a 3D pie of committed versus rolled-back transactions, plus two value labels beside
 * captions set from resources. The constructor replaces the three designer sample points with two
 * zero points named by Settings strings, so only indexes 0 and 1 exist afterwards. SetData writes
 * the two pie values by index, and SetDataAdd writes the system and database counts as text. The
 * draw handler colors the slices by argument.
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
	/// Pie chart of committed and rolled back transactions.
	/// </summary>
	public class ChartTransControl : System.Windows.Forms.UserControl
	{
		#region / Variables /

        private DevExpress.XtraCharts.ChartControl m_chart;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_boxDatabase;
        private System.Windows.Forms.Label m_boxSystem;
		private System.ComponentModel.Container components = null;
        private string m_commit = Settings.GetString("Serie_Commit");
        private string m_rollback = Settings.GetString("Serie_Rollback");
		#endregion

		#region / Constructor/Destructor /
		public ChartTransControl()
		{
			InitializeComponent();
            // chart
            m_chart.Legend.BackColor = Settings.LegendaBackColor;
            // Without this, the three designer sample points would stay in the series beside the
            // two real ones.
            m_chart.Series["Data"].Points.Clear();
            m_chart.Series["Data"].Points.Add(new SeriesPoint(m_commit, new double[] { 0.0d }));
            m_chart.Series["Data"].Points.Add(new SeriesPoint(m_rollback, new double[] { 0.0d }));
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartTransControl));
            DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series();
            DevExpress.XtraCharts.PiePointOptions piePointOptions1 = new DevExpress.XtraCharts.PiePointOptions();
            DevExpress.XtraCharts.Pie3DSeriesLabel pie3DSeriesLabel1 = new DevExpress.XtraCharts.Pie3DSeriesLabel();
            DevExpress.XtraCharts.Pie3DSeriesView pie3DSeriesView1 = new DevExpress.XtraCharts.Pie3DSeriesView();
            DevExpress.XtraCharts.SeriesPoint seriesPoint1 = new DevExpress.XtraCharts.SeriesPoint("Insertions", new object[] {((object)(50))});
            DevExpress.XtraCharts.SeriesPoint seriesPoint2 = new DevExpress.XtraCharts.SeriesPoint("Modifications", new object[] {((object)(100))});
            DevExpress.XtraCharts.SeriesPoint seriesPoint3 = new DevExpress.XtraCharts.SeriesPoint("Deletions", new object[] {((object)(50))});
            DevExpress.XtraCharts.Pie3DSeriesView pie3DSeriesView2 = new DevExpress.XtraCharts.Pie3DSeriesView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_boxDatabase = new System.Windows.Forms.Label();
            this.m_boxSystem = new System.Windows.Forms.Label();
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.Name = "label2";
            // 
            // m_boxDatabase
            // 
            resources.ApplyResources(this.m_boxDatabase, "m_boxDatabase");
            this.m_boxDatabase.BackColor = System.Drawing.Color.White;
            this.m_boxDatabase.Name = "m_boxDatabase";
            // 
            // m_boxSystem
            // 
            resources.ApplyResources(this.m_boxSystem, "m_boxSystem");
            this.m_boxSystem.BackColor = System.Drawing.Color.White;
            this.m_boxSystem.Name = "m_boxSystem";
            // 
            // ChartTransControl
            // 
            this.Controls.Add(this.m_boxDatabase);
            this.Controls.Add(this.m_boxSystem);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_chart);
            resources.ApplyResources(this, "$this");
            this.Name = "ChartTransControl";
            ((System.ComponentModel.ISupportInitialize)(simpleDiagram3d1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(series1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pie3DSeriesView2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region / Public Methods /
        public void SetData(int commited, int aborted)
        {
            // Example: SetData(95, 5) gives a commit slice of 95 and a rollback slice of 5. The
            // point options show raw values rather than percentages, with zero decimals.
            m_chart.Series[0].Points.BeginUpdate();
            try
            {
                m_chart.Series["Data"].Points[0].Values[0] = commited;
                m_chart.Series["Data"].Points[1].Values[0] = aborted;
            }
            finally
            {
                m_chart.Series[0].Points.EndUpdate();
            }
        }
        /// <summary>
        /// This updates the text of two labels and is independent of the chart. Each count is
        /// formatted with int.ToString under the current culture.
        /// </summary>
        public void SetDataAdd(int system, int database)
        {
            m_boxSystem.Text = system.ToString();
            m_boxDatabase.Text = database.ToString();
        }
        #endregion

        #region / Events /
        private void m_chart_CustomDrawSeriesPoint(object sender, DevExpress.XtraCharts.CustomDrawSeriesPointEventArgs e)
        {
            // Commit is drawn yellow and rollback green. Any other argument keeps its default
            // color.
            if (e.SeriesPoint.Argument == m_commit)
                e.SeriesDrawOptions.Color = Settings.ChartColors.yellow;
            else if (e.SeriesPoint.Argument == m_rollback)
                e.SeriesDrawOptions.Color = Settings.ChartColors.green;
        }
        #endregion
    }

}
