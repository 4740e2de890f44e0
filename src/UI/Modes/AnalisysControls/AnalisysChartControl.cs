/*
 * Shows log statistics as four captioned boxes, each holding one chart or totals control, laid out
 * by this control itself rather than by docking. The constructor builds the boxes, puts a child
 * control in each and hooks every box's expand and collapse events to one shared pair of handlers.
 * Those handlers record which box, if any, is expanded and then rerun the resize layout. That
 * layout either tiles all four boxes in a 2x2 grid or lets the expanded box fill the panel and
 * hides the others. ShowStatistic hands the fields of one StatisticInfo to the four child
 * controls.
 */
using System;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;


namespace Quest.LogReader.SqlServer.UI.Modes.AnalisysControls
{
	public class AnalisysChartControl : UserControl
	{
		#region Components
			private Quest.LogReader.SqlServer.UI.Components.ExtensionPanel m_pnlData;
			private Quest.LogReader.SqlServer.UI.Components.AdvancedBox m_boxDataChanges;
			private Quest.LogReader.SqlServer.UI.Components.AdvancedBox m_boxObjectChanges;
			private Quest.LogReader.SqlServer.UI.Components.AdvancedBox m_boxTransacts;
			private Quest.LogReader.SqlServer.UI.Components.AdvancedBox m_boxTotals;
			private System.ComponentModel.Container components = null;
		#endregion

		#region Variables
			/// <summary>
			/// Child controls created in the constructor, each docked to fill its box;
			/// ShowStatistic feeds them.
			/// </summary>
			private ChartChangesControl m_ctrlChanges;
			private ChartObjectsControl m_ctrlObjects;
			private ChartTransControl m_ctrlTrans;
			private TotalsControl m_ctrlTotals;
			/// <summary>
			/// Null means the grid layout; otherwise this is the box that raised PanelExpand and
			/// fills the panel alone.
			/// </summary>
			private Control m_expandedControl;
		#endregion

		#region Constructors
			public AnalisysChartControl()
			{
				// The boxes exist only after this call, and the captions set below replace the
				// ones the designer code assigns.
				InitializeComponent();

				m_ctrlChanges = new ChartChangesControl();
				m_ctrlChanges.Dock = DockStyle.Fill;
				m_boxDataChanges.Controls.Add(m_ctrlChanges);
				m_boxDataChanges.Caption = Settings.GetString("Title_DataChanges");

				m_ctrlObjects = new ChartObjectsControl();
				m_ctrlObjects.Dock = DockStyle.Fill;
				m_boxObjectChanges.Controls.Add(m_ctrlObjects);
				m_boxObjectChanges.Caption = Settings.GetString("Title_ObjectChanges");

				m_ctrlTrans = new ChartTransControl();
				m_ctrlTrans.Dock = DockStyle.Fill;
				m_boxTransacts.Controls.Add(m_ctrlTrans);
				m_boxTransacts.Caption = Settings.GetString("Title_Transacts");

				m_ctrlTotals = new TotalsControl();
				m_ctrlTotals.Dock = DockStyle.Fill;
				m_boxTotals.Controls.Add(m_ctrlTotals);
				m_boxTotals.Caption = Settings.GetString("Title_Totals");

				// Every box shares the same two handlers, which tell the boxes apart by sender.
				m_boxDataChanges.PanelExpand += new EventHandler(panelExpand);
				m_boxDataChanges.PanelCollapse += new EventHandler(panelCollapse);
				m_boxObjectChanges.PanelExpand += new EventHandler(panelExpand);
				m_boxObjectChanges.PanelCollapse += new EventHandler(panelCollapse);
				m_boxTransacts.PanelExpand += new EventHandler(panelExpand);
				m_boxTransacts.PanelCollapse += new EventHandler(panelCollapse);
				m_boxTotals.PanelExpand += new EventHandler(panelExpand);
				m_boxTotals.PanelCollapse += new EventHandler(panelCollapse);
			}

			protected override void Dispose( bool disposing )
			{
				if( disposing && components != null )
				{
					components.Dispose();
				}
				base.Dispose( disposing );
			}
		#endregion
		
		#region Methods
			private void InitializeComponent()
			{
				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnalisysChartControl));
				this.m_pnlData = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
				this.m_boxTotals = new Quest.LogReader.SqlServer.UI.Components.AdvancedBox();
				this.m_boxTransacts = new Quest.LogReader.SqlServer.UI.Components.AdvancedBox();
				this.m_boxObjectChanges = new Quest.LogReader.SqlServer.UI.Components.AdvancedBox();
				this.m_boxDataChanges = new Quest.LogReader.SqlServer.UI.Components.AdvancedBox();
				this.m_pnlData.SuspendLayout();
				this.SuspendLayout();
				// 
				// m_pnlData
				// 
				this.m_pnlData.Controls.Add(this.m_boxTotals);
				this.m_pnlData.Controls.Add(this.m_boxTransacts);
				this.m_pnlData.Controls.Add(this.m_boxObjectChanges);
				this.m_pnlData.Controls.Add(this.m_boxDataChanges);
				resources.ApplyResources(this.m_pnlData, "m_pnlData");
				this.m_pnlData.Name = "m_pnlData";
				this.m_pnlData.ShowBorder = false;
				this.m_pnlData.ShowEdge = true;
				this.m_pnlData.Resize += new System.EventHandler(this.m_pnlData_Resize);
				// 
				// m_boxTotals
				// 
				this.m_boxTotals.Caption = "  Totals";
				this.m_boxTotals.DoubleClickPreview = true;
				resources.ApplyResources(this.m_boxTotals, "m_boxTotals");
				this.m_boxTotals.Name = "m_boxTotals";
				// 
				// m_boxTransacts
				// 
				this.m_boxTransacts.Caption = "  Transactions";
				this.m_boxTransacts.DoubleClickPreview = true;
				resources.ApplyResources(this.m_boxTransacts, "m_boxTransacts");
				this.m_boxTransacts.Name = "m_boxTransacts";
				// 
				// m_boxObjectChanges
				// 
				this.m_boxObjectChanges.Caption = "  Table modifications";
				this.m_boxObjectChanges.DoubleClickPreview = true;
				resources.ApplyResources(this.m_boxObjectChanges, "m_boxObjectChanges");
				this.m_boxObjectChanges.Name = "m_boxObjectChanges";
				// 
				// m_boxDataChanges
				// 
				this.m_boxDataChanges.Caption = "  Data modifications";
				this.m_boxDataChanges.DoubleClickPreview = true;
				resources.ApplyResources(this.m_boxDataChanges, "m_boxDataChanges");
				this.m_boxDataChanges.Name = "m_boxDataChanges";
				// 
				// AnalisysChartControl
				// 
				this.BackColor = System.Drawing.SystemColors.Window;
				this.Controls.Add(this.m_pnlData);
				resources.ApplyResources(this, "$this");
				this.Name = "AnalisysChartControl";
				this.m_pnlData.ResumeLayout(false);
				this.ResumeLayout(false);
			}

			/// <summary>
			/// Record, object and transaction counts each go to their own chart; LSN range and
			/// record total go to the totals control.
			/// </summary>
			public void ShowStatistic(StatisticInfo statistic)
			{
				m_ctrlChanges.SetData(statistic.RecInsert, statistic.RecUpdate, statistic.RecDelete);
				m_ctrlObjects.SetData(statistic.ObjInsert, statistic.ObjUpdate, statistic.ObjDelete);
				m_ctrlTrans.SetData(statistic.TransCommit, statistic.TransAbort);
				m_ctrlTrans.SetDataAdd(statistic.TransSystem, statistic.TransUser);
				m_ctrlTotals.SetData(statistic.LsnFirst, statistic.LsnLast, statistic.RecTotal);
			}
		#endregion
		
		#region Handlers


			/// <summary>
			/// Sizes come from this control's own Width and Height, with a 4-pixel gap (loc) around
			/// and between boxes.
			/// </summary>
			private void m_pnlData_Resize(object sender, EventArgs e)
			{
				// With either size at zero the formulas below give negative values, e.g. Height 0
				// gives h = (0 - 12) / 2 = -6.
				if (Height == 0 || Width == 0)
				{
					return;
				}
				
				int loc = 4;
				int count = 2;

				if (m_expandedControl == null)
				{
					// Example: Width 408, Height 308 gives w = (408 - 12) / 2 = 198 and h = 148,
					// so Transacts starts at x = 206 and the bottom row at y = 156.
					int h = (Height - loc * (count + 1)) / count;
					int w = (Width - loc * (count + 1)) / count;
					
					m_boxTotals.Bounds = new System.Drawing.Rectangle(loc, loc, w, h);
					m_boxTransacts.Bounds = new System.Drawing.Rectangle(loc * 2 + w, loc, w, h);

					m_boxDataChanges.Bounds = new System.Drawing.Rectangle(loc, loc * 2 + h, w, h);
					m_boxObjectChanges.Bounds = new System.Drawing.Rectangle(loc * 2 + w, loc * 2 + h, w, h);

					m_boxTotals.Visible = true;
					m_boxTransacts.Visible = true;
					m_boxDataChanges.Visible = true;
					m_boxObjectChanges.Visible = true;
				}
				else
				{
					// Only two gaps are taken off each side, so the same 408x308 control gives the
					// expanded box 400x300 at (4,4).
					int h = Height - loc * count;
					int w = Width - loc * count;
					
					// Raises the box above its hidden siblings in z-order before it takes the full
					// area.
					m_expandedControl.BringToFront();
					m_expandedControl.Bounds = new System.Drawing.Rectangle(loc, loc, w, h);
					m_boxTotals.Visible = (m_expandedControl == m_boxTotals);
					m_boxTransacts.Visible = (m_expandedControl == m_boxTransacts);
					m_boxDataChanges.Visible = (m_expandedControl == m_boxDataChanges);
					m_boxObjectChanges.Visible = (m_expandedControl == m_boxObjectChanges);
				}
			}

			private void panelExpand(object sender, EventArgs e)
			{
				// Sender is the box whose PanelExpand fired; the layout compares it against the
				// four box fields.
				m_expandedControl = (Control)sender;
				m_pnlData_Resize(m_pnlData, EventArgs.Empty);
			}

			private void panelCollapse(object sender, EventArgs e)
			{
				m_expandedControl = null;
				m_pnlData_Resize(m_pnlData, EventArgs.Empty);
			}
		#endregion
	}
}
