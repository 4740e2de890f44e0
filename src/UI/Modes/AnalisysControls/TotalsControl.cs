/*
 * Displays the first and last LSN of a log range and its record count in three value labels. Each
 * value label is paired with a caption label whose text and layout come from the resource file.
 * SetData writes the values into the labels.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Modes.AnalisysControls
{
	/// <summary>
	/// Shows the first and last LSN and the total record count.
	/// </summary>
	public class TotalsControl : System.Windows.Forms.UserControl
	{
		#region / Variables /
		private System.Windows.Forms.Label m_boxLsnFirst;
		private System.Windows.Forms.Label m_lblLsnFirst;
		private System.Windows.Forms.Label m_boxLsnLast;
		private System.Windows.Forms.Label m_lblLsnLast;
		private System.Windows.Forms.Label m_boxRecTotal;
		private System.Windows.Forms.Label m_lblRecTotal;
		private System.ComponentModel.Container components = null;
		#endregion

		#region / Constructor/Destructor /
		public TotalsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TotalsControl));
            this.m_boxLsnFirst = new System.Windows.Forms.Label();
            this.m_lblLsnFirst = new System.Windows.Forms.Label();
            this.m_boxLsnLast = new System.Windows.Forms.Label();
            this.m_lblLsnLast = new System.Windows.Forms.Label();
            this.m_boxRecTotal = new System.Windows.Forms.Label();
            this.m_lblRecTotal = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_boxLsnFirst
            // 
            resources.ApplyResources(this.m_boxLsnFirst, "m_boxLsnFirst");
            this.m_boxLsnFirst.Name = "m_boxLsnFirst";
            // 
            // m_lblLsnFirst
            // 
            resources.ApplyResources(this.m_lblLsnFirst, "m_lblLsnFirst");
            this.m_lblLsnFirst.Name = "m_lblLsnFirst";
            // 
            // m_boxLsnLast
            // 
            resources.ApplyResources(this.m_boxLsnLast, "m_boxLsnLast");
            this.m_boxLsnLast.Name = "m_boxLsnLast";
            // 
            // m_lblLsnLast
            // 
            resources.ApplyResources(this.m_lblLsnLast, "m_lblLsnLast");
            this.m_lblLsnLast.Name = "m_lblLsnLast";
            // 
            // m_boxRecTotal
            // 
            resources.ApplyResources(this.m_boxRecTotal, "m_boxRecTotal");
            this.m_boxRecTotal.Name = "m_boxRecTotal";
            // 
            // m_lblRecTotal
            // 
            resources.ApplyResources(this.m_lblRecTotal, "m_lblRecTotal");
            this.m_lblRecTotal.Name = "m_lblRecTotal";
            // 
            // TotalsControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_boxRecTotal);
            this.Controls.Add(this.m_lblRecTotal);
            this.Controls.Add(this.m_boxLsnLast);
            this.Controls.Add(this.m_lblLsnLast);
            this.Controls.Add(this.m_boxLsnFirst);
            this.Controls.Add(this.m_lblLsnFirst);
            resources.ApplyResources(this, "$this");
            this.Name = "TotalsControl";
            this.ResumeLayout(false);

		}
		#endregion

		#region / Methods /
        public void SetData(LogLSN lsnFirst, LogLSN lsnLast, int total)
		{
            // A null LSN clears the label rather than throwing, so a missing bound shows blank.
            if (lsnFirst!=null)
                m_boxLsnFirst.Text = lsnFirst.ToString();
            else
                m_boxLsnFirst.Text = string.Empty;

            if (lsnLast != null)
                m_boxLsnLast.Text = lsnLast.ToString();
            else
                m_boxLsnLast.Text = string.Empty;

            m_boxRecTotal.Text = total.ToString();
		}
		#endregion
		
		#region / Private Methods /
		private double getPercent(int part, int full)
		{
			// Returns a fraction, not a percent: getPercent(3, 4) gives 0.75. A zero full returns
			// 0 instead of the NaN or infinity that double division by zero would give.
			if (full==0) return 0;
			return ((double)part/(double)full);
		}

		#endregion
	}
}
