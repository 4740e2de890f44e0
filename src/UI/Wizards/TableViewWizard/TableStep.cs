/*
 * Lets the user choose one user table from the objects the log reader reports. On first selection
 * it builds a list with one entry per object ID and sorts it by name, then by creation time. Each
 * forward visit binds that list to the lookup box. Leaving forward requires a selection, and a new
 * TableFilter is created only when the chosen table's ID differs from the current filter.
 * EditValueChanged shows the creation time and raises OnChanged so the wizard re-checks IsValid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;

using Quest.Windows.UI;

using DevExpress.XtraEditors;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    public class TableStep : BaseStep
    {
        public TableStep()
            : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public override void OnFirstSelect()
        {
            base.OnFirstSelect();
            // The wait indicator covers the object scan; the finally block hides it even if
            // reading or sorting throws.
            WaitControl.ShowWait(Wizard);
            try
            {
                // The scan runs only while m_tables is null; later calls only re-sort the existing
                // list.
                if (m_tables == null)
                {
                    m_tables = new List<TableDescr>();
                    Dictionary<int, TableDescr> tables = new Dictionary<int, TableDescr>();
                    foreach (ObjectInfo ti in Wizard.Properties.Reader.GetAllObjects())
                    {
                        if (ti.Type == ObjectType.UserTable)
                        {
                            TableDescr td = null;
                            // When an ID appears again, the entry with the greater CreateLsn wins.
                            // For example, ID 5 seen with LSN 10 and then with LSN 20 ends up
                            // holding the LSN-20 object.
                            if (tables.TryGetValue(ti.ID, out td))
                            {
                                if (td.TableInfo.CreateLsn < ti.CreateLsn)
                                {
                                    td.TableInfo = ti;
                                }
                            }
                            else
                            {
                                // The same TableDescr goes into both the list and the dictionary,
                                // so a later replacement through the dictionary also shows in the
                                // list.
                                td = new TableDescr(ti);
                                m_tables.Add(td);
                                tables.Add(td.TableInfo.ID, td);
                            }
                        }
                    }
                }
                // Sort uses TableDescr.CompareTo.
                m_tables.Sort();
            }
            finally
            {
                WaitControl.HideWait(Wizard);
            }
        }
        public override void OnSelected(WizardControlEventArgs e)
        {
            base.OnSelected(e);
            if (e.Direction == WizardDirection.Forward)
            {
                // Binding happens only on forward entry; coming back from a later step keeps the
                // current selection.
                m_boxTable.Properties.DataSource = m_tables;
            }
        }
        public override void OnDeselected(WizardControlEventArgs e)
        {
            base.OnDeselected(e);
            if (e.Direction == WizardDirection.Forward)
            {
                // Navigation is refused until a table is chosen.
                TableDescr td = m_boxTable.EditValue as TableDescr;
                if (td == null)
                {
                    e.Cancel = true;
                    return;
                }

                // If the current filter already targets this table ID, it is kept along with
                // anything set on it. Otherwise a new filter is built from the object info that
                // SysTables returns for the table's CreateLsn and ID.
                if (Wizard.Properties.Filter == null || (Wizard.Properties.Filter.Table.ID != td.TableInfo.ID))
                {
                    ObjectInfo info = Wizard.Properties.Reader.SysTables.GetObjectInfoById(td.TableInfo.CreateLsn, td.TableInfo.ID, false);

                    Wizard.Properties.Filter = new TableFilter(info);
                }

            }
        }

        private void m_boxTable_EditValueChanged(object sender, EventArgs e)
        {
            TableDescr td = m_boxTable.EditValue as TableDescr;
            if (td == null)
            {
                m_boxCreated.Text = string.Empty;
            }
            else
            {
                // "G" is the general date plus long time pattern of the current culture.
                m_boxCreated.Text = td.Created.ToString("G");
            }
            // Notifies the wizard so it can re-evaluate IsValid and the navigation buttons.
            OnChanged(new WizardControlEventArgs(this));
        }
        #region Internal IsValid
        public override bool IsValid()
        {
            return m_boxTable.EditValue != null;
        }
        #endregion

        /// <summary>
        /// Row object for the lookup box; the designer binds its TableName and Created properties
        /// as the two columns.
        /// </summary>
        class TableDescr : IComparable<TableDescr>
        {
            private ObjectInfo m_info;
            public TableDescr(ObjectInfo info)
            {
                m_info = info;
            }
            public ObjectInfo TableInfo 
            {
                get{return m_info;}
                set { m_info = value; }
            }
            public string TableName
            {
                get { return m_info.FullName; }
            }
            public DateTime Created
            {
                get { return m_info.Created; }
            }

            #region IComparable<TableDescr> Members

            public int CompareTo(TableDescr other)
            {
                // Orders by full name, then by creation time. For example, two entries named
                // "dbo.T" with different IDs are listed oldest first.
                int ret = m_info.FullName.CompareTo(other.m_info.FullName);
                if (ret == 0)
                {
                    ret = m_info.Created.CompareTo(other.m_info.Created);
                }

                return ret;
            }

            #endregion
        }

        #region Component Designer generated code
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableStep));
            this.label1 = new System.Windows.Forms.Label();
            this.m_boxTable = new DevExpress.XtraEditors.LookUpEdit();
            this.m_pnlTable = new System.Windows.Forms.Panel();
            this.m_boxCreated = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTable.Properties)).BeginInit();
            this.m_pnlTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_boxTable
            // 
            resources.ApplyResources(this.m_boxTable, "m_boxTable");
            this.m_boxTable.Name = "m_boxTable";
            this.m_boxTable.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.m_boxTable.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("TableName", "Table Name", 30),
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Created", "Created", 20, DevExpress.Utils.FormatType.DateTime, "G", true, DevExpress.Utils.HorzAlignment.Default, DevExpress.Data.ColumnSortOrder.None)});
            this.m_boxTable.Properties.DisplayMember = "TableName";
            this.m_boxTable.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.m_boxTable.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            this.m_boxTable.Properties.LookAndFeel.UseWindowsXPTheme = true;
            this.m_boxTable.Properties.NullText = resources.GetString("m_boxTable.Properties.NullText");
            this.m_boxTable.Properties.ShowLines = false;
            this.m_boxTable.EditValueChanged += new System.EventHandler(this.m_boxTable_EditValueChanged);
            // 
            // m_pnlTable
            // 
            this.m_pnlTable.Controls.Add(this.m_boxCreated);
            this.m_pnlTable.Controls.Add(this.label2);
            this.m_pnlTable.Controls.Add(this.label1);
            this.m_pnlTable.Controls.Add(this.m_boxTable);
            resources.ApplyResources(this.m_pnlTable, "m_pnlTable");
            this.m_pnlTable.Name = "m_pnlTable";
            // 
            // m_boxCreated
            // 
            resources.ApplyResources(this.m_boxCreated, "m_boxCreated");
            this.m_boxCreated.Name = "m_boxCreated";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // TableStep
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BannerCaption = "Select Table";
            this.BannerText = "Select table to view.";
            this.Caption = "Select Table";
            this.Controls.Add(this.m_pnlTable);
            this.Name = "TableStep";
            this.StepName = "Table";
            ((System.ComponentModel.ISupportInitialize)(this.m_boxTable.Properties)).EndInit();
            this.m_pnlTable.ResumeLayout(false);
            this.m_pnlTable.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// Stays null until the first selection builds it.
        /// </summary>
        private List<TableDescr> m_tables = null;

        #region Controls
        private System.Windows.Forms.Label label1;
        private DevExpress.XtraEditors.LookUpEdit m_boxTable;
        private System.Windows.Forms.Panel m_pnlTable;
        #endregion
        private System.Windows.Forms.Label m_boxCreated;
        private System.Windows.Forms.Label label2;
    }
}
