/*
 * A WinForms user control that counts log records over an index range of a reader and shows the
 * totals, with percentages, in read-only text boxes. The counter fields persist between calls:
 * ClearData zeroes them, AppendData adds one range on top of whatever is already counted, and
 * RecalcData does both so only the given range is counted. Every public path ends in showData,
 * which rewrites every box from the counters. Percent boxes go through getPercent, which returns
 * zero when the denominator is zero.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Components;

namespace Quest.LogReader.SqlServer.UI.Modes.AnalisysControls {
    public class AnalisysTotalsControl : System.Windows.Forms.UserControl {
        private ExtensionPanel m_pnlData;
        private DevExpress.XtraEditors.TextEdit m_boxObjUpdate;
        private DevExpress.XtraEditors.TextEdit m_boxObjInsert;
        private System.Windows.Forms.Label m_lblObjInsert;
        private DevExpress.XtraEditors.TextEdit m_boxObjDelete;
        private System.Windows.Forms.Label m_lblObjDelete;
        private DevExpress.XtraEditors.TextEdit m_boxTransAbortPrc;
        private DevExpress.XtraEditors.TextEdit m_boxTransAbort;
        private System.Windows.Forms.Label m_lblTransAbort;
        private DevExpress.XtraEditors.TextEdit m_boxTransCommitPrc;
        private DevExpress.XtraEditors.TextEdit m_boxTransCommit;
        private System.Windows.Forms.Label m_lblTransCommit;
        private DevExpress.XtraEditors.TextEdit m_boxTransTotal;
        private System.Windows.Forms.Label m_lblTransTotal;
        private DevExpress.XtraEditors.TextEdit m_boxRecUpdatePrc;
        private DevExpress.XtraEditors.TextEdit m_boxRecDeletePrc;
        private DevExpress.XtraEditors.TextEdit m_boxRecInsertPrc;
        private DevExpress.XtraEditors.TextEdit m_boxRecUpdate;
        private System.Windows.Forms.Label m_lblRecUpdate;
        private DevExpress.XtraEditors.TextEdit m_boxRecDelete;
        private System.Windows.Forms.Label m_lblRecDelete;
        private DevExpress.XtraEditors.TextEdit m_boxRecInsert;
        private System.Windows.Forms.Label m_lblRecInsert;
        private DevExpress.XtraEditors.TextEdit m_boxRecTotal;
        private System.Windows.Forms.Label m_lblRecTotal;
        private System.Windows.Forms.Label m_lblObjUpdate;
        private DevExpress.XtraEditors.TextEdit m_boxTransUserPrc;
        private DevExpress.XtraEditors.TextEdit m_boxTransUser;
        private System.Windows.Forms.Label m_lblTransUser;
        private DevExpress.XtraEditors.TextEdit m_boxTransSystemPrc;
        private DevExpress.XtraEditors.TextEdit m_boxTransSystem;
        private System.Windows.Forms.Label m_lblTransSystem;
        private DevExpress.XtraEditors.TextEdit m_boxLsnFirst;
        private System.Windows.Forms.Label m_lblLsnFirst;
        private DevExpress.XtraEditors.TextEdit m_boxLsnLast;
        private System.Windows.Forms.Label m_lblLsnLast;

        /// <summary>
        /// A null first LSN means nothing has been counted since the last ClearData. AppendData
        /// sets it only while it is null, but overwrites the last LSN on every record, so the pair
        /// spans the records counted.
        /// </summary>
        private LogLSN m_lsnFirst = null;
        private LogLSN m_lsnLast = null;
        private DateTime m_dateFirst = DateTime.MinValue;
        private DateTime m_dateLast = DateTime.MinValue;
        /// <summary>
        /// These counters keep growing across AppendData calls until ClearData resets them.
        /// </summary>
        private int m_recTotal = 0;
        private int m_recInsert = 0;
        private int m_recUpdate = 0;
        private int m_recDelete = 0;
        private int m_objInsert = 0;
        private int m_objUpdate = 0;
        private int m_objDelete = 0;
        private int m_transTotal = 0;
        private int m_transCommit = 0;
        private int m_transAbort = 0;
        private int m_transUser = 0;
        private int m_transSystem = 0;
        private System.ComponentModel.Container components = null;

        public AnalisysTotalsControl() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // The counters already start at zero, but this fills the boxes with zeros and 0.00% so
            // they are not blank before any data arrives.
            ClearData();
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // Only the designer container is disposed here; the child controls go with the base
            // dispose.
            if( disposing ) {
                if(components != null) {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnalisysTotalsControl));
            this.m_pnlData = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_boxLsnLast = new DevExpress.XtraEditors.TextEdit();
            this.m_lblLsnLast = new System.Windows.Forms.Label();
            this.m_boxLsnFirst = new DevExpress.XtraEditors.TextEdit();
            this.m_lblLsnFirst = new System.Windows.Forms.Label();
            this.m_boxTransSystemPrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxTransUserPrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxTransUser = new DevExpress.XtraEditors.TextEdit();
            this.m_lblTransUser = new System.Windows.Forms.Label();
            this.m_boxTransSystem = new DevExpress.XtraEditors.TextEdit();
            this.m_lblTransSystem = new System.Windows.Forms.Label();
            this.m_lblObjUpdate = new System.Windows.Forms.Label();
            this.m_boxObjUpdate = new DevExpress.XtraEditors.TextEdit();
            this.m_boxObjInsert = new DevExpress.XtraEditors.TextEdit();
            this.m_lblObjInsert = new System.Windows.Forms.Label();
            this.m_boxObjDelete = new DevExpress.XtraEditors.TextEdit();
            this.m_lblObjDelete = new System.Windows.Forms.Label();
            this.m_boxTransAbortPrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxTransAbort = new DevExpress.XtraEditors.TextEdit();
            this.m_lblTransAbort = new System.Windows.Forms.Label();
            this.m_boxTransCommitPrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxTransCommit = new DevExpress.XtraEditors.TextEdit();
            this.m_lblTransCommit = new System.Windows.Forms.Label();
            this.m_boxTransTotal = new DevExpress.XtraEditors.TextEdit();
            this.m_lblTransTotal = new System.Windows.Forms.Label();
            this.m_boxRecUpdatePrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxRecDeletePrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxRecInsertPrc = new DevExpress.XtraEditors.TextEdit();
            this.m_boxRecUpdate = new DevExpress.XtraEditors.TextEdit();
            this.m_lblRecUpdate = new System.Windows.Forms.Label();
            this.m_boxRecDelete = new DevExpress.XtraEditors.TextEdit();
            this.m_lblRecDelete = new System.Windows.Forms.Label();
            this.m_boxRecInsert = new DevExpress.XtraEditors.TextEdit();
            this.m_lblRecInsert = new System.Windows.Forms.Label();
            this.m_boxRecTotal = new DevExpress.XtraEditors.TextEdit();
            this.m_lblRecTotal = new System.Windows.Forms.Label();
            this.m_pnlData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxLsnLast.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxLsnFirst.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransSystemPrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransUserPrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransSystem.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxObjUpdate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxObjInsert.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxObjDelete.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransAbortPrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransAbort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransCommitPrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransCommit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransTotal.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecUpdatePrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecDeletePrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecInsertPrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecUpdate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecDelete.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecInsert.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecTotal.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // m_pnlData
            // 
            this.m_pnlData.Controls.Add(this.m_boxLsnLast);
            this.m_pnlData.Controls.Add(this.m_lblLsnLast);
            this.m_pnlData.Controls.Add(this.m_boxLsnFirst);
            this.m_pnlData.Controls.Add(this.m_lblLsnFirst);
            this.m_pnlData.Controls.Add(this.m_boxTransSystemPrc);
            this.m_pnlData.Controls.Add(this.m_boxTransUserPrc);
            this.m_pnlData.Controls.Add(this.m_boxTransUser);
            this.m_pnlData.Controls.Add(this.m_lblTransUser);
            this.m_pnlData.Controls.Add(this.m_boxTransSystem);
            this.m_pnlData.Controls.Add(this.m_lblTransSystem);
            this.m_pnlData.Controls.Add(this.m_lblObjUpdate);
            this.m_pnlData.Controls.Add(this.m_boxObjUpdate);
            this.m_pnlData.Controls.Add(this.m_boxObjInsert);
            this.m_pnlData.Controls.Add(this.m_lblObjInsert);
            this.m_pnlData.Controls.Add(this.m_boxObjDelete);
            this.m_pnlData.Controls.Add(this.m_lblObjDelete);
            this.m_pnlData.Controls.Add(this.m_boxTransAbortPrc);
            this.m_pnlData.Controls.Add(this.m_boxTransAbort);
            this.m_pnlData.Controls.Add(this.m_lblTransAbort);
            this.m_pnlData.Controls.Add(this.m_boxTransCommitPrc);
            this.m_pnlData.Controls.Add(this.m_boxTransCommit);
            this.m_pnlData.Controls.Add(this.m_lblTransCommit);
            this.m_pnlData.Controls.Add(this.m_boxTransTotal);
            this.m_pnlData.Controls.Add(this.m_lblTransTotal);
            this.m_pnlData.Controls.Add(this.m_boxRecUpdatePrc);
            this.m_pnlData.Controls.Add(this.m_boxRecDeletePrc);
            this.m_pnlData.Controls.Add(this.m_boxRecInsertPrc);
            this.m_pnlData.Controls.Add(this.m_boxRecUpdate);
            this.m_pnlData.Controls.Add(this.m_lblRecUpdate);
            this.m_pnlData.Controls.Add(this.m_boxRecDelete);
            this.m_pnlData.Controls.Add(this.m_lblRecDelete);
            this.m_pnlData.Controls.Add(this.m_boxRecInsert);
            this.m_pnlData.Controls.Add(this.m_lblRecInsert);
            this.m_pnlData.Controls.Add(this.m_boxRecTotal);
            this.m_pnlData.Controls.Add(this.m_lblRecTotal);
            resources.ApplyResources(this.m_pnlData, "m_pnlData");
            this.m_pnlData.Name = "m_pnlData";
            this.m_pnlData.ShowBorder = false;
            this.m_pnlData.ShowEdge = true;
            // 
            // m_boxLsnLast
            // 
            resources.ApplyResources(this.m_boxLsnLast, "m_boxLsnLast");
            this.m_boxLsnLast.Name = "m_boxLsnLast";
            this.m_boxLsnLast.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxLsnLast.Properties.ReadOnly = true;
            // 
            // m_lblLsnLast
            // 
            resources.ApplyResources(this.m_lblLsnLast, "m_lblLsnLast");
            this.m_lblLsnLast.Name = "m_lblLsnLast";
            // 
            // m_boxLsnFirst
            // 
            resources.ApplyResources(this.m_boxLsnFirst, "m_boxLsnFirst");
            this.m_boxLsnFirst.Name = "m_boxLsnFirst";
            this.m_boxLsnFirst.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxLsnFirst.Properties.ReadOnly = true;
            // 
            // m_lblLsnFirst
            // 
            resources.ApplyResources(this.m_lblLsnFirst, "m_lblLsnFirst");
            this.m_lblLsnFirst.Name = "m_lblLsnFirst";
            // 
            // m_boxTransSystemPrc
            // 
            resources.ApplyResources(this.m_boxTransSystemPrc, "m_boxTransSystemPrc");
            this.m_boxTransSystemPrc.Name = "m_boxTransSystemPrc";
            this.m_boxTransSystemPrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxTransSystemPrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxTransSystemPrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxTransSystemPrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxTransSystemPrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransSystemPrc.Properties.ReadOnly = true;
            // 
            // m_boxTransUserPrc
            // 
            resources.ApplyResources(this.m_boxTransUserPrc, "m_boxTransUserPrc");
            this.m_boxTransUserPrc.Name = "m_boxTransUserPrc";
            this.m_boxTransUserPrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxTransUserPrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxTransUserPrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxTransUserPrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxTransUserPrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransUserPrc.Properties.ReadOnly = true;
            // 
            // m_boxTransUser
            // 
            resources.ApplyResources(this.m_boxTransUser, "m_boxTransUser");
            this.m_boxTransUser.Name = "m_boxTransUser";
            this.m_boxTransUser.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransUser.Properties.ReadOnly = true;
            // 
            // m_lblTransUser
            // 
            resources.ApplyResources(this.m_lblTransUser, "m_lblTransUser");
            this.m_lblTransUser.Name = "m_lblTransUser";
            // 
            // m_boxTransSystem
            // 
            resources.ApplyResources(this.m_boxTransSystem, "m_boxTransSystem");
            this.m_boxTransSystem.Name = "m_boxTransSystem";
            this.m_boxTransSystem.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransSystem.Properties.ReadOnly = true;
            // 
            // m_lblTransSystem
            // 
            resources.ApplyResources(this.m_lblTransSystem, "m_lblTransSystem");
            this.m_lblTransSystem.Name = "m_lblTransSystem";
            // 
            // m_lblObjUpdate
            // 
            resources.ApplyResources(this.m_lblObjUpdate, "m_lblObjUpdate");
            this.m_lblObjUpdate.Name = "m_lblObjUpdate";
            // 
            // m_boxObjUpdate
            // 
            resources.ApplyResources(this.m_boxObjUpdate, "m_boxObjUpdate");
            this.m_boxObjUpdate.Name = "m_boxObjUpdate";
            this.m_boxObjUpdate.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxObjUpdate.Properties.ReadOnly = true;
            // 
            // m_boxObjInsert
            // 
            resources.ApplyResources(this.m_boxObjInsert, "m_boxObjInsert");
            this.m_boxObjInsert.Name = "m_boxObjInsert";
            this.m_boxObjInsert.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxObjInsert.Properties.ReadOnly = true;
            // 
            // m_lblObjInsert
            // 
            resources.ApplyResources(this.m_lblObjInsert, "m_lblObjInsert");
            this.m_lblObjInsert.Name = "m_lblObjInsert";
            // 
            // m_boxObjDelete
            // 
            resources.ApplyResources(this.m_boxObjDelete, "m_boxObjDelete");
            this.m_boxObjDelete.Name = "m_boxObjDelete";
            this.m_boxObjDelete.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxObjDelete.Properties.ReadOnly = true;
            // 
            // m_lblObjDelete
            // 
            resources.ApplyResources(this.m_lblObjDelete, "m_lblObjDelete");
            this.m_lblObjDelete.Name = "m_lblObjDelete";
            // 
            // m_boxTransAbortPrc
            // 
            resources.ApplyResources(this.m_boxTransAbortPrc, "m_boxTransAbortPrc");
            this.m_boxTransAbortPrc.Name = "m_boxTransAbortPrc";
            this.m_boxTransAbortPrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxTransAbortPrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxTransAbortPrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxTransAbortPrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxTransAbortPrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransAbortPrc.Properties.ReadOnly = true;
            // 
            // m_boxTransAbort
            // 
            resources.ApplyResources(this.m_boxTransAbort, "m_boxTransAbort");
            this.m_boxTransAbort.Name = "m_boxTransAbort";
            this.m_boxTransAbort.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransAbort.Properties.ReadOnly = true;
            // 
            // m_lblTransAbort
            // 
            resources.ApplyResources(this.m_lblTransAbort, "m_lblTransAbort");
            this.m_lblTransAbort.Name = "m_lblTransAbort";
            // 
            // m_boxTransCommitPrc
            // 
            resources.ApplyResources(this.m_boxTransCommitPrc, "m_boxTransCommitPrc");
            this.m_boxTransCommitPrc.Name = "m_boxTransCommitPrc";
            this.m_boxTransCommitPrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxTransCommitPrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxTransCommitPrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxTransCommitPrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxTransCommitPrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransCommitPrc.Properties.ReadOnly = true;
            // 
            // m_boxTransCommit
            // 
            resources.ApplyResources(this.m_boxTransCommit, "m_boxTransCommit");
            this.m_boxTransCommit.Name = "m_boxTransCommit";
            this.m_boxTransCommit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransCommit.Properties.ReadOnly = true;
            // 
            // m_lblTransCommit
            // 
            resources.ApplyResources(this.m_lblTransCommit, "m_lblTransCommit");
            this.m_lblTransCommit.Name = "m_lblTransCommit";
            // 
            // m_boxTransTotal
            // 
            resources.ApplyResources(this.m_boxTransTotal, "m_boxTransTotal");
            this.m_boxTransTotal.Name = "m_boxTransTotal";
            this.m_boxTransTotal.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxTransTotal.Properties.ReadOnly = true;
            // 
            // m_lblTransTotal
            // 
            resources.ApplyResources(this.m_lblTransTotal, "m_lblTransTotal");
            this.m_lblTransTotal.Name = "m_lblTransTotal";
            // 
            // m_boxRecUpdatePrc
            // 
            resources.ApplyResources(this.m_boxRecUpdatePrc, "m_boxRecUpdatePrc");
            this.m_boxRecUpdatePrc.Name = "m_boxRecUpdatePrc";
            this.m_boxRecUpdatePrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxRecUpdatePrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxRecUpdatePrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxRecUpdatePrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxRecUpdatePrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecUpdatePrc.Properties.ReadOnly = true;
            // 
            // m_boxRecDeletePrc
            // 
            resources.ApplyResources(this.m_boxRecDeletePrc, "m_boxRecDeletePrc");
            this.m_boxRecDeletePrc.Name = "m_boxRecDeletePrc";
            this.m_boxRecDeletePrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxRecDeletePrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxRecDeletePrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxRecDeletePrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxRecDeletePrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecDeletePrc.Properties.ReadOnly = true;
            // 
            // m_boxRecInsertPrc
            // 
            resources.ApplyResources(this.m_boxRecInsertPrc, "m_boxRecInsertPrc");
            this.m_boxRecInsertPrc.Name = "m_boxRecInsertPrc";
            this.m_boxRecInsertPrc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_boxRecInsertPrc.Properties.Appearance.Options.UseFont = true;
            this.m_boxRecInsertPrc.Properties.Appearance.Options.UseTextOptions = true;
            this.m_boxRecInsertPrc.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.m_boxRecInsertPrc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecInsertPrc.Properties.ReadOnly = true;
            // 
            // m_boxRecUpdate
            // 
            resources.ApplyResources(this.m_boxRecUpdate, "m_boxRecUpdate");
            this.m_boxRecUpdate.Name = "m_boxRecUpdate";
            this.m_boxRecUpdate.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecUpdate.Properties.ReadOnly = true;
            // 
            // m_lblRecUpdate
            // 
            resources.ApplyResources(this.m_lblRecUpdate, "m_lblRecUpdate");
            this.m_lblRecUpdate.Name = "m_lblRecUpdate";
            // 
            // m_boxRecDelete
            // 
            resources.ApplyResources(this.m_boxRecDelete, "m_boxRecDelete");
            this.m_boxRecDelete.Name = "m_boxRecDelete";
            this.m_boxRecDelete.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecDelete.Properties.ReadOnly = true;
            // 
            // m_lblRecDelete
            // 
            resources.ApplyResources(this.m_lblRecDelete, "m_lblRecDelete");
            this.m_lblRecDelete.Name = "m_lblRecDelete";
            // 
            // m_boxRecInsert
            // 
            resources.ApplyResources(this.m_boxRecInsert, "m_boxRecInsert");
            this.m_boxRecInsert.Name = "m_boxRecInsert";
            this.m_boxRecInsert.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecInsert.Properties.ReadOnly = true;
            // 
            // m_lblRecInsert
            // 
            resources.ApplyResources(this.m_lblRecInsert, "m_lblRecInsert");
            this.m_lblRecInsert.Name = "m_lblRecInsert";
            // 
            // m_boxRecTotal
            // 
            resources.ApplyResources(this.m_boxRecTotal, "m_boxRecTotal");
            this.m_boxRecTotal.Name = "m_boxRecTotal";
            this.m_boxRecTotal.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_boxRecTotal.Properties.ReadOnly = true;
            // 
            // m_lblRecTotal
            // 
            resources.ApplyResources(this.m_lblRecTotal, "m_lblRecTotal");
            this.m_lblRecTotal.Name = "m_lblRecTotal";
            // 
            // AnalisysTotalsControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_pnlData);
            resources.ApplyResources(this, "$this");
            this.Name = "AnalisysTotalsControl";
            this.m_pnlData.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_boxLsnLast.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxLsnFirst.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransSystemPrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransUserPrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransSystem.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxObjUpdate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxObjInsert.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxObjDelete.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransAbortPrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransAbort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransCommitPrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransCommit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTransTotal.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecUpdatePrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecDeletePrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecInsertPrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecUpdate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecDelete.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecInsert.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxRecTotal.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// The LSNs are reset to null so the next counted record becomes the new first LSN.
        /// </summary>
        public void ClearData() {
            m_lsnFirst = null; m_lsnLast = null;
            m_recTotal = 0;
            m_recInsert = 0; m_recUpdate = 0; m_recDelete = 0;
            m_objInsert = 0; m_objUpdate = 0; m_objDelete = 0;
            m_transTotal = 0; m_transCommit = 0; m_transAbort = 0;
            m_transUser = 0; m_transSystem = 0;
            showData();
        }
        /// <summary>
        /// Clearing first makes the result reflect only this range, unlike AppendData, which
        /// accumulates.
        /// </summary>
        public void RecalcData(LogReaderSQL reader, int begIndex, int endIndex) {
        	ClearData();
            AppendData(reader, begIndex, endIndex);
        }
        public void AppendData(LogReaderSQL reader, int begIndex, int endIndex) {
            // Both ends are inclusive and the upper end is clamped to the record count. For
            // begIndex 5, endIndex 10 and 8 records, indices 5 to 7 are counted, which is three
            // records. If begIndex is past either limit nothing is counted, but the boxes are
            // still redrawn.
            for (int i = begIndex; i <= endIndex && i < reader.Records.Count; i++) {
                LogRecord recor = reader.Records[i];
                m_recTotal++;
                if (m_lsnFirst == null) m_lsnFirst = recor.CurrentLSN;
                m_lsnLast = recor.CurrentLSN;
                // IsDML is tested before IsDDL, so a record flagged as both counts only toward the
                // record counters. Any other operation adds only to the overall record total.
                if (recor.IsDML) {
                    switch (recor.Operation) {
                        case LogOperation.LOP_INSERT_ROWS:
                            m_recInsert++;
                            break;
                        case LogOperation.LOP_DELETE_ROWS:
                            m_recDelete++;
                            break;
                        case LogOperation.LOP_MODIFY_ROW:
                        case LogOperation.LOP_MODIFY_COLUMNS:
                            m_recUpdate++;
                            break;
                    }
                } else if(recor.IsDDL) {
                    switch (recor.Operation) {
                        case LogOperation.LOP_INSERT_ROWS:
                            m_objInsert++;
                            break;
                        case LogOperation.LOP_DELETE_ROWS:
                            m_objDelete++;
                            break;
                        case LogOperation.LOP_MODIFY_COLUMNS:
                        case LogOperation.LOP_MODIFY_ROW:
                            m_objUpdate++;
                            break;
                    }
                } 
                // This test runs for every record, whatever the DML/DDL branch did. A transaction
                // is counted at its begin record.
                if (recor.Operation == LogOperation.LOP_BEGIN_XACT) {
                    m_transTotal++;
					// A transaction with no end record adds to the total but to neither commit nor
					// abort. For 4 begins where 3 have ended and 2 committed, the result is 2
					// commits (50.00%) and 1 abort (25.00%).
					if(recor.Transaction != null && recor.Transaction.EndRecord != null) {
                        if (recor.Transaction.Commited) {
                            m_transCommit++;
                        } else {
                            m_transAbort++;
                        }
                    }
                }
            }
            // Redrawing once after the loop keeps the boxes from updating on every record.
            showData();
        }
        private void showData() {
            if(m_lsnFirst != null)
                m_boxLsnFirst.Text = m_lsnFirst.ToString(); else m_boxLsnFirst.Text = String.Empty;
            if(m_lsnLast != null)
                m_boxLsnLast.Text = m_lsnLast.ToString(); else m_boxLsnLast.Text = String.Empty;
            m_boxRecTotal.Text = m_recTotal.ToString();
            // The record percentages divide by the insert+update+delete sum rather than the record
            // total, so the three add up to 100% once any of them is nonzero. With 10 records, 3
            // inserts, 1 delete and 0 updates, that gives 75.00%, 25.00% and 0.00%.
            int recProcTotal = m_recInsert + m_recUpdate + m_recDelete;
            m_boxRecInsert.Text = m_recInsert.ToString();
            m_boxRecInsertPrc.Text = getPercent(m_recInsert, recProcTotal).ToString("0.00%");
            m_boxRecDelete.Text = m_recDelete.ToString();
            m_boxRecDeletePrc.Text = getPercent(m_recDelete, recProcTotal).ToString("0.00%");
            m_boxRecUpdate.Text = m_recUpdate.ToString();
            m_boxRecUpdatePrc.Text = getPercent(m_recUpdate, recProcTotal).ToString("0.00%");
            // Object counts get no percentage boxes.
            m_boxObjInsert.Text = m_objInsert.ToString();
            m_boxObjDelete.Text = m_objDelete.ToString();
            m_boxObjUpdate.Text = m_objUpdate.ToString();
            m_boxTransTotal.Text = m_transTotal.ToString();
            m_boxTransCommit.Text = m_transCommit.ToString();
            // The transaction percentages divide by all begin records, including those still open.
            m_boxTransCommitPrc.Text = getPercent(m_transCommit, m_transTotal).ToString("0.00%");
            m_boxTransAbort.Text = m_transAbort.ToString();
            m_boxTransAbortPrc.Text = getPercent(m_transAbort, m_transTotal).ToString("0.00%");
            m_boxTransUser.Text = m_transUser.ToString();
            m_boxTransUserPrc.Text = getPercent(m_transUser, m_transTotal).ToString("0.00%");
            m_boxTransSystem.Text = m_transSystem.ToString();
            m_boxTransSystemPrc.Text = getPercent(m_transSystem, m_transTotal).ToString("0.00%");
        }
        /// <summary>
        /// This returns a fraction such as 0.75, and the "0.00%" format multiplies it by 100 for
        /// display. Returning 0 for a zero denominator keeps 0/0 from showing as NaN.
        /// </summary>
        private double getPercent(int part, int full) {
            if(full == 0) return 0.0;
            return part / ((double)full);
        }
    }
}
