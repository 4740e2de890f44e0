/*
 * Lists per-table change counts in a read-only grid whose columns are named, inserts, deletes and
 * updates, with grouping and column menus turned off. ShowStatistic rebinds the grid to a copy of
 * a statistic's table list, and GetActiveGrid exposes the grid to callers.
 */
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;


namespace Quest.LogReader.SqlServer.UI.Modes.AnalisysControls
{
	public class AnalisysObjectsControl : UserControl
	{
		#region Components
			private Quest.LogReader.SqlServer.UI.Components.ExtensionPanel m_pnlData;
			private DevExpress.XtraGrid.GridControl m_grid;
			private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
			private DevExpress.XtraGrid.Columns.GridColumn m_colName;
			private DevExpress.XtraGrid.Columns.GridColumn m_colInsert;
			private DevExpress.XtraGrid.Columns.GridColumn m_colDelete;
			private DevExpress.XtraGrid.Columns.GridColumn m_colUpdate;
			private System.ComponentModel.Container components = null;
		#endregion
		
		#region Constructors
			public AnalisysObjectsControl()
			{
				InitializeComponent();
				// Runs after InitializeComponent because m_grid is only created there.
				GridHelper.SetDefaultGridProperties(m_grid);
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
				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnalisysObjectsControl));
				this.m_pnlData = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
				this.m_grid = new DevExpress.XtraGrid.GridControl();
				this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
				this.m_colName = new DevExpress.XtraGrid.Columns.GridColumn();
				this.m_colInsert = new DevExpress.XtraGrid.Columns.GridColumn();
				this.m_colDelete = new DevExpress.XtraGrid.Columns.GridColumn();
				this.m_colUpdate = new DevExpress.XtraGrid.Columns.GridColumn();
				this.m_pnlData.SuspendLayout();
				((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
				((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
				this.SuspendLayout();
				// 
				// m_pnlData
				// 
				this.m_pnlData.Controls.Add(this.m_grid);
				resources.ApplyResources(this.m_pnlData, "m_pnlData");
				this.m_pnlData.Name = "m_pnlData";
				this.m_pnlData.ShowBorder = false;
				this.m_pnlData.ShowEdge = true;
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
				this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
				this.m_colName,
				this.m_colInsert,
				this.m_colDelete,
				this.m_colUpdate});
				this.m_gridView.GridControl = this.m_grid;
				this.m_gridView.Name = "m_gridView";
				this.m_gridView.OptionsBehavior.Editable = false;
				this.m_gridView.OptionsCustomization.AllowGroup = false;
				this.m_gridView.OptionsMenu.EnableColumnMenu = false;
				this.m_gridView.OptionsMenu.EnableFooterMenu = false;
				this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
				this.m_gridView.OptionsView.ShowGroupPanel = false;
				// 
				// m_colName
				// 
				resources.ApplyResources(this.m_colName, "m_colName");
				this.m_colName.Name = "m_colName";
				this.m_colName.OptionsColumn.AllowFocus = false;
				this.m_colName.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
				this.m_colName.OptionsColumn.AllowMove = false;
				this.m_colName.OptionsColumn.ReadOnly = true;
				this.m_colName.OptionsColumn.ShowInCustomizationForm = false;
				// 
				// m_colInsert
				// 
				this.m_colInsert.AppearanceCell.Options.UseTextOptions = true;
				this.m_colInsert.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
				this.m_colInsert.AppearanceHeader.Options.UseTextOptions = true;
				this.m_colInsert.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
				resources.ApplyResources(this.m_colInsert, "m_colInsert");
				this.m_colInsert.Name = "m_colInsert";
				this.m_colInsert.OptionsColumn.AllowFocus = false;
				this.m_colInsert.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
				this.m_colInsert.OptionsColumn.AllowMove = false;
				this.m_colInsert.OptionsColumn.ReadOnly = true;
				this.m_colInsert.OptionsColumn.ShowInCustomizationForm = false;
				// 
				// m_colDelete
				// 
				this.m_colDelete.AppearanceCell.Options.UseTextOptions = true;
				this.m_colDelete.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
				this.m_colDelete.AppearanceHeader.Options.UseTextOptions = true;
				this.m_colDelete.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
				resources.ApplyResources(this.m_colDelete, "m_colDelete");
				this.m_colDelete.Name = "m_colDelete";
				this.m_colDelete.OptionsColumn.AllowFocus = false;
				this.m_colDelete.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
				this.m_colDelete.OptionsColumn.AllowMove = false;
				this.m_colDelete.OptionsColumn.ReadOnly = true;
				this.m_colDelete.OptionsColumn.ShowInCustomizationForm = false;
				// 
				// m_colUpdate
				// 
				this.m_colUpdate.AppearanceCell.Options.UseTextOptions = true;
				this.m_colUpdate.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
				this.m_colUpdate.AppearanceHeader.Options.UseTextOptions = true;
				this.m_colUpdate.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
				resources.ApplyResources(this.m_colUpdate, "m_colUpdate");
				this.m_colUpdate.Name = "m_colUpdate";
				this.m_colUpdate.OptionsColumn.AllowFocus = false;
				this.m_colUpdate.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
				this.m_colUpdate.OptionsColumn.AllowMove = false;
				this.m_colUpdate.OptionsColumn.ReadOnly = true;
				this.m_colUpdate.OptionsColumn.ShowInCustomizationForm = false;
				// 
				// AnalisysObjectsControl
				// 
				this.BackColor = System.Drawing.SystemColors.Window;
				this.Controls.Add(this.m_pnlData);
				resources.ApplyResources(this, "$this");
				this.Name = "AnalisysObjectsControl";
				this.m_pnlData.ResumeLayout(false);
				((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
				((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
				this.ResumeLayout(false);
			}
			
			public void ShowStatistic(StatisticInfo statistic)
			{
				// The grid is bound to a fresh List copy of TableChanges, not to TableChanges
				// itself; a null TableChanges makes the List constructor throw.
				System.Collections.Generic.List<StatisticInfo.TableInfo> grdstd = new System.Collections.Generic.List<StatisticInfo.TableInfo>(statistic.TableChanges);
				m_grid.DataSource = grdstd;

			}

			/// <summary>
			/// Returns the same grid instance every time, so callers act on the live bound view.
			/// </summary>
			public DevExpress.XtraGrid.GridControl GetActiveGrid()
			{
				return m_grid;
			}
		#endregion
	}
}
