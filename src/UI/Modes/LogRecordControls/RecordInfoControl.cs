/*
 * A detail panel for a single log record. A common panel of read-only boxes shows context,
 * operation, flag bits, current and previous LSN and transaction ID, and tabs show a name/value
 * grid of the record's custom properties and a hex dump of its raw data. The constructor builds a
 * two-column DataTable and binds it to the grid once; each ShowRecord call stores the record,
 * fills the boxes, then refills that table and rebuilds the dump. A null record empties every
 * part. Resizing keeps the common panel at half the control's width.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using Quest.LogReader.SqlServer.PL;
using DataReader = Quest.DatabaseReader.SqlServer.PL.DataReader;
using Quest.LogReader.SqlServer.UI.Components;
using System.Text;
using System.Data;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	public class RecordInfoControl : UserControl
	{
		public RecordInfoControl()
		{
			this.InitializeComponent();
			
			// Initialize grid control properties.
			GridHelper.SetDefaultGridProperties(this.m_gridCustom);
			
			// Initialize internal objects.
			this.createData();
		}
		
		#region Component Designer generated code
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordInfoControl));
            this.m_pnlControl = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_pnlCustom = new System.Windows.Forms.Panel();
            this.m_tabCustom = new Quest.LogReader.SqlServer.UI.Components.FlatTabControl();
            this.m_tabCustomAttrs = new System.Windows.Forms.TabPage();
            this.m_gridCustom = new DevExpress.XtraGrid.GridControl();
            this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.m_colName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_tabCustomData = new System.Windows.Forms.TabPage();
            this.m_boxData = new System.Windows.Forms.TextBox();
            this.m_lblCustom = new System.Windows.Forms.Label();
            this.m_pnlCommon = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_boxOperation = new System.Windows.Forms.TextBox();
            this.m_lblOperation = new System.Windows.Forms.Label();
            this.m_boxContext = new System.Windows.Forms.TextBox();
            this.m_lblContext = new System.Windows.Forms.Label();
            this.m_boxCurrentLsn = new System.Windows.Forms.TextBox();
            this.m_lblFlagBits = new System.Windows.Forms.Label();
            this.m_boxTransId = new System.Windows.Forms.TextBox();
            this.m_boxPrevLsn = new System.Windows.Forms.TextBox();
            this.m_lblCurrentLsn = new System.Windows.Forms.Label();
            this.m_lblPrevLSN = new System.Windows.Forms.Label();
            this.m_lblTransId = new System.Windows.Forms.Label();
            this.m_boxFlagBits = new System.Windows.Forms.TextBox();
            this.m_pnlControl.SuspendLayout();
            this.m_pnlCustom.SuspendLayout();
            this.m_tabCustom.SuspendLayout();
            this.m_tabCustomAttrs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridCustom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            this.m_tabCustomData.SuspendLayout();
            this.m_pnlCommon.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_pnlControl
            // 
            this.m_pnlControl.Controls.Add(this.m_pnlCustom);
            this.m_pnlControl.Controls.Add(this.m_pnlCommon);
            resources.ApplyResources(this.m_pnlControl, "m_pnlControl");
            this.m_pnlControl.Name = "m_pnlControl";
            this.m_pnlControl.ShowBorder = false;
            this.m_pnlControl.ShowEdge = false;
            // 
            // m_pnlCustom
            // 
            this.m_pnlCustom.Controls.Add(this.m_tabCustom);
            this.m_pnlCustom.Controls.Add(this.m_lblCustom);
            resources.ApplyResources(this.m_pnlCustom, "m_pnlCustom");
            this.m_pnlCustom.Name = "m_pnlCustom";
            // 
            // m_tabCustom
            // 
            resources.ApplyResources(this.m_tabCustom, "m_tabCustom");
            this.m_tabCustom.Controls.Add(this.m_tabCustomAttrs);
            this.m_tabCustom.Controls.Add(this.m_tabCustomData);
            this.m_tabCustom.Name = "m_tabCustom";
            this.m_tabCustom.SelectedIndex = 0;
            // 
            // m_tabCustomAttrs
            // 
            this.m_tabCustomAttrs.Controls.Add(this.m_gridCustom);
            resources.ApplyResources(this.m_tabCustomAttrs, "m_tabCustomAttrs");
            this.m_tabCustomAttrs.Name = "m_tabCustomAttrs";
            this.m_tabCustomAttrs.UseVisualStyleBackColor = true;
            // 
            // m_gridCustom
            // 
            resources.ApplyResources(this.m_gridCustom, "m_gridCustom");
            this.m_gridCustom.EmbeddedNavigator.Name = "";
            this.m_gridCustom.MainView = this.m_gridView;
            this.m_gridCustom.Name = "m_gridCustom";
            this.m_gridCustom.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
            // 
            // m_gridView
            // 
            this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colName,
            this.m_colValue});
            this.m_gridView.FixedLineWidth = 1;
            this.m_gridView.GridControl = this.m_gridCustom;
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.OptionsBehavior.AutoSelectAllInEditor = false;
            this.m_gridView.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.m_gridView.OptionsBehavior.Editable = false;
            this.m_gridView.OptionsCustomization.AllowFilter = false;
            this.m_gridView.OptionsCustomization.AllowGroup = false;
            this.m_gridView.OptionsCustomization.AllowSort = false;
            this.m_gridView.OptionsView.ShowColumnHeaders = false;
            this.m_gridView.OptionsView.ShowDetailButtons = false;
            this.m_gridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.m_gridView.OptionsView.ShowGroupPanel = false;
            this.m_gridView.OptionsView.ShowIndicator = false;
            // 
            // m_colName
            // 
            resources.ApplyResources(this.m_colName, "m_colName");
            this.m_colName.FieldName = "name";
            this.m_colName.Name = "m_colName";
            this.m_colName.OptionsColumn.AllowEdit = false;
            this.m_colName.OptionsColumn.AllowFocus = false;
            this.m_colName.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colName.OptionsColumn.AllowMove = false;
            this.m_colName.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.m_colName.OptionsColumn.ReadOnly = true;
            this.m_colName.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colName.OptionsFilter.AllowFilter = false;
            // 
            // m_colValue
            // 
            resources.ApplyResources(this.m_colValue, "m_colValue");
            this.m_colValue.FieldName = "value";
            this.m_colValue.Name = "m_colValue";
            this.m_colValue.OptionsColumn.AllowEdit = false;
            this.m_colValue.OptionsColumn.AllowFocus = false;
            this.m_colValue.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colValue.OptionsColumn.AllowMove = false;
            this.m_colValue.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.m_colValue.OptionsColumn.ReadOnly = true;
            this.m_colValue.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colValue.OptionsFilter.AllowFilter = false;
            // 
            // m_tabCustomData
            // 
            this.m_tabCustomData.Controls.Add(this.m_boxData);
            resources.ApplyResources(this.m_tabCustomData, "m_tabCustomData");
            this.m_tabCustomData.Name = "m_tabCustomData";
            this.m_tabCustomData.UseVisualStyleBackColor = true;
            // 
            // m_boxData
            // 
            this.m_boxData.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.m_boxData, "m_boxData");
            this.m_boxData.Name = "m_boxData";
            this.m_boxData.ReadOnly = true;
            // 
            // m_lblCustom
            // 
            resources.ApplyResources(this.m_lblCustom, "m_lblCustom");
            this.m_lblCustom.Name = "m_lblCustom";
            // 
            // m_pnlCommon
            // 
            this.m_pnlCommon.Controls.Add(this.label1);
            this.m_pnlCommon.Controls.Add(this.m_boxOperation);
            this.m_pnlCommon.Controls.Add(this.m_lblOperation);
            this.m_pnlCommon.Controls.Add(this.m_boxContext);
            this.m_pnlCommon.Controls.Add(this.m_lblContext);
            this.m_pnlCommon.Controls.Add(this.m_boxCurrentLsn);
            this.m_pnlCommon.Controls.Add(this.m_lblFlagBits);
            this.m_pnlCommon.Controls.Add(this.m_boxTransId);
            this.m_pnlCommon.Controls.Add(this.m_boxPrevLsn);
            this.m_pnlCommon.Controls.Add(this.m_lblCurrentLsn);
            this.m_pnlCommon.Controls.Add(this.m_lblPrevLSN);
            this.m_pnlCommon.Controls.Add(this.m_lblTransId);
            this.m_pnlCommon.Controls.Add(this.m_boxFlagBits);
            resources.ApplyResources(this.m_pnlCommon, "m_pnlCommon");
            this.m_pnlCommon.Name = "m_pnlCommon";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_boxOperation
            // 
            resources.ApplyResources(this.m_boxOperation, "m_boxOperation");
            this.m_boxOperation.Name = "m_boxOperation";
            this.m_boxOperation.ReadOnly = true;
            // 
            // m_lblOperation
            // 
            resources.ApplyResources(this.m_lblOperation, "m_lblOperation");
            this.m_lblOperation.Name = "m_lblOperation";
            // 
            // m_boxContext
            // 
            resources.ApplyResources(this.m_boxContext, "m_boxContext");
            this.m_boxContext.Name = "m_boxContext";
            this.m_boxContext.ReadOnly = true;
            // 
            // m_lblContext
            // 
            resources.ApplyResources(this.m_lblContext, "m_lblContext");
            this.m_lblContext.Name = "m_lblContext";
            // 
            // m_boxCurrentLsn
            // 
            resources.ApplyResources(this.m_boxCurrentLsn, "m_boxCurrentLsn");
            this.m_boxCurrentLsn.Name = "m_boxCurrentLsn";
            this.m_boxCurrentLsn.ReadOnly = true;
            // 
            // m_lblFlagBits
            // 
            resources.ApplyResources(this.m_lblFlagBits, "m_lblFlagBits");
            this.m_lblFlagBits.Name = "m_lblFlagBits";
            // 
            // m_boxTransId
            // 
            resources.ApplyResources(this.m_boxTransId, "m_boxTransId");
            this.m_boxTransId.Name = "m_boxTransId";
            this.m_boxTransId.ReadOnly = true;
            // 
            // m_boxPrevLsn
            // 
            resources.ApplyResources(this.m_boxPrevLsn, "m_boxPrevLsn");
            this.m_boxPrevLsn.Name = "m_boxPrevLsn";
            this.m_boxPrevLsn.ReadOnly = true;
            // 
            // m_lblCurrentLsn
            // 
            resources.ApplyResources(this.m_lblCurrentLsn, "m_lblCurrentLsn");
            this.m_lblCurrentLsn.Name = "m_lblCurrentLsn";
            // 
            // m_lblPrevLSN
            // 
            resources.ApplyResources(this.m_lblPrevLSN, "m_lblPrevLSN");
            this.m_lblPrevLSN.Name = "m_lblPrevLSN";
            // 
            // m_lblTransId
            // 
            resources.ApplyResources(this.m_lblTransId, "m_lblTransId");
            this.m_lblTransId.Name = "m_lblTransId";
            // 
            // m_boxFlagBits
            // 
            resources.ApplyResources(this.m_boxFlagBits, "m_boxFlagBits");
            this.m_boxFlagBits.Name = "m_boxFlagBits";
            this.m_boxFlagBits.ReadOnly = true;
            // 
            // RecordInfoControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_pnlControl);
            this.Name = "RecordInfoControl";
            this.Resize += new System.EventHandler(this.RecordInfoControl_Resize);
            this.m_pnlControl.ResumeLayout(false);
            this.m_pnlCustom.ResumeLayout(false);
            this.m_pnlCustom.PerformLayout();
            this.m_tabCustom.ResumeLayout(false);
            this.m_tabCustomAttrs.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_gridCustom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            this.m_tabCustomData.ResumeLayout(false);
            this.m_tabCustomData.PerformLayout();
            this.m_pnlCommon.ResumeLayout(false);
            this.m_pnlCommon.PerformLayout();
            this.ResumeLayout(false);
        }
		
		#endregion
		
		#region Fields; Contructors
		
		private ObjectInfo m_objectInfo = null;
		private LogRecord m_logRecord = null;
		
		private ExtensionPanel m_pnlControl;
		private Panel m_pnlCustom;
		private DevExpress.XtraGrid.GridControl m_gridCustom;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colName;
		private DevExpress.XtraGrid.Columns.GridColumn m_colValue;
		private Panel m_pnlCommon;
		private TextBox m_boxOperation;
		private Label m_lblOperation;
		private TextBox m_boxContext;
		private Label m_lblContext;
		private TextBox m_boxCurrentLsn;
		private Label m_lblFlagBits;
		private TextBox m_boxTransId;
		private TextBox m_boxPrevLsn;
		private Label m_lblCurrentLsn;
		private Label m_lblPrevLSN;
		private Label m_lblTransId;
		private TextBox m_boxFlagBits;
		private Label label1;
		private Label m_lblCustom;
		
		/// <summary>
		/// Bound as the grid's data source in createData and reused; loadData clears and refills it
		/// rather than replacing it.
		/// </summary>
		private System.Data.DataTable m_data;
		
		private FlatTabControl m_tabCustom;
		private TabPage m_tabCustomAttrs;
		private TabPage m_tabCustomData;
		private TextBox m_boxData;
		private System.ComponentModel.Container components = null;

        #endregion
		
		#region Properties
		
		public ObjectInfo ObjectInfo
		{
			get
			{
				return this.m_objectInfo;
			}
		}
		
		public LogRecord LogRecord
		{
			get
			{
				return this.m_logRecord;
			}
		}
		
		#endregion
		
		#region Reading Methods
		
		public void ShowRecord(LogRecord logRecord, ObjectInfo objectInfo)
		{
			this.m_logRecord = logRecord;
			this.m_objectInfo = objectInfo;
			
			// Fill common values.
			if (m_logRecord != null)
			{
				m_boxContext.Text = m_logRecord.Context.ToString();
				m_boxOperation.Text = m_logRecord.Operation.ToString();
				m_boxFlagBits.Text = m_logRecord.FlagBits.ToString();
				m_boxCurrentLsn.Text = getLsnText(m_logRecord.CurrentLSN);
				m_boxPrevLsn.Text = getLsnText(m_logRecord.PreviousLSN);
				m_boxTransId.Text = m_logRecord.TransactionID.ToString();
			}
			else
			{
				m_boxContext.Text = string.Empty;
				m_boxOperation.Text = string.Empty;
				m_boxFlagBits.Text = string.Empty;
				m_boxCurrentLsn.Text = string.Empty;
				m_boxPrevLsn.Text = string.Empty;
				m_boxTransId.Text = string.Empty;
			}
			
			// Fill custom values.
			loadData();
			loadHex();
		}

        #endregion

        #region Methods

        /// <summary>
        /// A null LSN shows as an empty box.
        /// </summary>
        private string getLsnText(LogLSN lsn)
		{
			if (lsn == null)
				return string.Empty;
            else
                return lsn.ToString();
		}

        #endregion

        #region Grid data methods

        private void createData()
		{
			m_data = new DataTable();
			m_data.Columns.Add("name", typeof(string));
			m_data.Columns.Add("value", typeof(string));
			
			m_gridCustom.DataSource = m_data;
		}

        private void loadData()
		{
			// Init grid.
			m_gridCustom.BeginUpdate();
			
			m_data.Clear();
			
			if (m_logRecord != null)
			{
				System.Collections.Specialized.NameValueCollection props = m_logRecord.GetCustomProperties();
				
				for (int i = 0; i < props.Count; i++)
				{
					DataRow row = m_data.NewRow();
					row["name"] = props.Keys[i];
					// Values longer than 256 characters are cut to their first 256 followed by
					// "...", e.g. a 300-character value shows as 259 characters.
					if (props[i].Length > 256)
						row["value"] = props[i].Substring(0, 256) + "...";
					else
						row["value"] = props[i];
					
					m_data.Rows.Add(row);
                }
			}
			
			// Marks the new rows as unchanged, so the table keeps no pending added rows between
			// calls.
			m_data.AcceptChanges();
			
			// Finalize data updating.
			m_gridCustom.EndUpdate();
		}

        #endregion

        #region Hexadexamal methods

        /// <summary>
        /// Builds lines of up to 8 bytes: a hex offset, a colon, the bytes in hex separated by
        /// spaces, then their ASCII form. A line is finished only when a ninth byte arrives, so the
        /// last line is completed after the loop. An empty Data array leaves the box empty because
        /// pos stays 0.
        /// </summary>
        private void loadHex()
		{
			if (m_logRecord != null)
			{
				StringBuilder hex = new StringBuilder();
				
				int pos = 0;
                int currentByteNum = 0;

                // Holds the current line's bytes for the ASCII column. It is overwritten in place,
                // and getAscii reads only the first pos entries, so stale bytes from an earlier
                // line are never shown.
                byte[] data = new byte[8];

                foreach (byte b in m_logRecord.Data)
				{
					if (pos >= 8)
					{
						hex.Append(" " + getAscii(data, pos));
						hex.Append(Environment.NewLine);
						// The offset advances by 8 per full line, so the lines are labeled 0, 8,
						// 16 and so on.
						currentByteNum += pos;
						pos = 0;
					}
					
					if (pos == 0)
					{
						hex.Append(DataReader.IntToHex(currentByteNum, 2) + ":");
					}
					
					hex.Append(" ");
					hex.Append(DataReader.IntToHex(b, 1));
					data[pos] = b;
					
					pos++;
				}
				
				if (pos > 0)
				{
					// A short last line is padded with three spaces per missing byte before its
					// ASCII column, e.g. 5 bytes get 9 spaces.
					if (pos < 8)
						hex.Append(new string(' ', (8 - pos) * 3));
					
					hex.Append(" " + getAscii(data, pos));
				}
				
				m_boxData.Text = hex.ToString();
			}
			else
				m_boxData.Text = string.Empty;
		}

        /// <summary>
        /// Bytes below 32 become '.', and the rest are decoded one at a time through ASCII, which
        /// turns bytes above 127 into '?'.
        /// </summary>
        private string getAscii(byte[] data, int len)
        {
            char[] symbols = new char[len];

            for (int i = 0; i < len; i++)
            {
                if (data[i] < 32)
                    symbols[i] = '.';
                else
                    symbols[i] = Encoding.ASCII.GetChars(data, i, 1)[0];
            }

            return new string(symbols);
        }

        #endregion

        #region Events

        private void RecordInfoControl_Resize(object sender, EventArgs e)
		{
			// Keeps the common panel at half the control's width, e.g. 600 wide gives 300.
			m_pnlCommon.Width = this.Width / 2;
		}
		
		#endregion
	}
}
