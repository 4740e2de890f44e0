/*
 * Lets the user build a log filter record across seven tabs: general, tables, operations, logins,
 * users, hosts and applications. ResetReader fills the checked lists from the reader through
 * loadData. Each group checkbox then enables its inputs through applyChecks. The Apply button
 * copies the form into m_filter with formToFilter and raises FilterChanged. SetFilter, FilterClear
 * and FilterDefaults go the other way through filterToForm. m_dmlMode decides whether m_boxOpers
 * holds LogCommandName wrappers or bare LogOperation values, and m_checkMode stops the check
 * handlers from re-entering each other while they change checks in code.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.PL;


namespace Quest.LogReader.SqlServer.UI.Modes.FilterControls
{
	/// <summary>
	/// Hosts an ExtensionPanel holding a TabControl and a strip of three buttons. All filter state
	/// lives in m_filter, which the Filter property hands out as the same object, not a copy.
	/// </summary>
	public class FilterControl : System.Windows.Forms.UserControl
	{
        private ExtensionPanel m_pnlControl;
        private System.Windows.Forms.TabControl m_tabPages;
        private System.Windows.Forms.TabPage m_tabGeneral;
        private System.Windows.Forms.TabPage m_tabTable;
        private System.Windows.Forms.TabPage m_tabOpers;
        private System.Windows.Forms.TabPage m_tabLogins;
        private System.Windows.Forms.TabPage m_tabUsers;
        private System.Windows.Forms.TabPage m_tabHost;
        private System.Windows.Forms.TabPage m_tabApps;
        private System.Windows.Forms.Panel m_pnlGeneral1;
        /// <summary>
        /// Each m_chk* group checkbox does two things: it enables or disables its inputs in
        /// applyChecks, and it decides whether formToFilter writes that criterion at all.
        /// </summary>
        private System.Windows.Forms.CheckBox m_chkPeriod;
        private DevExpress.XtraEditors.DateEdit m_boxToDate;
        private System.Windows.Forms.Label m_lblToDate;
        private System.Windows.Forms.Label m_lblFromDate;
        private DevExpress.XtraEditors.DateEdit m_boxFromDate;
        private System.Windows.Forms.Panel m_pnlGeneral2;
        private System.Windows.Forms.CheckBox m_chkTrans;
        private System.Windows.Forms.CheckBox m_chkLsns;
        private System.Windows.Forms.Label m_lblTrans;
        private System.Windows.Forms.Label m_lblLsnBeg;
        private System.Windows.Forms.Label m_lblLsnEnd;
        private System.Windows.Forms.TextBox m_boxTrans;
        private System.Windows.Forms.TextBox m_boxLsnEnd;
        private System.Windows.Forms.TextBox m_boxLsnBeg;
        private System.Windows.Forms.Panel m_pnlTables;
        private System.Windows.Forms.Label m_lblSlot;
        private System.Windows.Forms.TextBox m_boxSlot;
        private System.Windows.Forms.Label m_lblPage;
        private System.Windows.Forms.TextBox m_boxPage;
        private System.Windows.Forms.CheckBox m_chkPages;
        private System.Windows.Forms.Button m_btnTablesClearAll;
        private System.Windows.Forms.Button m_btnTablesSelectAll;
        private System.Windows.Forms.CheckBox m_chkTables;
        private System.Windows.Forms.CheckedListBox m_boxTables;
        private System.Windows.Forms.Panel m_pnlTables1;
        private System.Windows.Forms.Panel m_pnlOpers;
        private System.Windows.Forms.CheckBox m_chkOpersData;
        private System.Windows.Forms.Button m_btnOpersClearAll;
        private System.Windows.Forms.Button m_btnOpersSelectAll;
        private System.Windows.Forms.CheckBox m_chkOpers;
        private System.Windows.Forms.CheckedListBox m_boxOpers;
        private System.Windows.Forms.Panel m_pnlOpers1;
        private System.Windows.Forms.Panel m_pnlLogins;
        private System.Windows.Forms.Label m_lblSpid;
        private System.Windows.Forms.TextBox m_boxSpid;
        private System.Windows.Forms.CheckBox m_chkSpid;
        private System.Windows.Forms.CheckBox m_chkLogins;
        private System.Windows.Forms.Button m_btnLoginsClearAll;
        private System.Windows.Forms.Button m_btnLoginsSelectAll;
        private System.Windows.Forms.CheckedListBox m_boxLogins;
        private System.Windows.Forms.Panel m_pnlLogins1;
        private System.Windows.Forms.Panel m_pnlUsers;
        private System.Windows.Forms.Button m_btnUsersClearAll;
        private System.Windows.Forms.Button m_btnUsersSelectAll;
        private System.Windows.Forms.CheckBox m_chkUsers;
        private System.Windows.Forms.CheckedListBox m_boxUsers;
        private System.Windows.Forms.Panel m_pnlUsers1;
        private System.Windows.Forms.Panel m_pnlHosts;
        private System.Windows.Forms.Button m_btnHostsClearAll;
        private System.Windows.Forms.Button m_btnHostsSelectAll;
        private System.Windows.Forms.CheckBox m_chkHosts;
        private System.Windows.Forms.CheckedListBox m_boxHosts;
        private System.Windows.Forms.Panel m_pnlHosts1;
        private System.Windows.Forms.Panel m_pnlApps;
        private System.Windows.Forms.Button m_btnAppsClearAll;
        private System.Windows.Forms.Button m_btnAppsSelectAll;
        private System.Windows.Forms.CheckBox m_chkApps;
        private System.Windows.Forms.CheckedListBox m_boxApps;
        private System.Windows.Forms.Panel m_pnlApps1;
        private System.Windows.Forms.Panel m_pnlButtons;
        private System.Windows.Forms.Button m_btnDefaults;
        private System.Windows.Forms.Button m_btnApply;
        private System.Windows.Forms.Button m_btnClear;
        /// <summary>
        /// panel1 to panel6 each hold the select-all and clear-all buttons of one checked list.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Panel panel4;
        private Panel panel5;
        private Panel panel6;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Sets the item type of m_boxOpers: LogCommandName when true, LogOperation when false.
		/// loadData, formToFilter, filterToForm, testOpersData and m_chkOpersData_CheckedChanged
		/// all cast the items by this flag. If the flag changes after loading without a reload,
		/// those casts throw InvalidCastException.
		/// </summary>
		private bool m_dmlMode = false;
		/// <summary>
		/// Set while a handler changes checks in code. CheckedChanged and ItemCheck events raised
		/// by those changes then return at once instead of recursing.
		/// </summary>
		private bool m_checkMode = false;
		/// <summary>
		/// When true, loadData offers only the insert, update and delete row commands, and the
		/// Tables tab and m_chkOpersData are taken away.
		/// </summary>
		private bool m_tvMode = false;

		/// <summary>
		/// Source of objects, SPIDs and users for loadData. It is only read when ResetReader
		/// received a non-null reader.
		/// </summary>
		private LogReaderSQL m_reader = null;

		/// <summary>
		/// The record being edited. SetFilter may replace it with the caller's instance, and
		/// callers holding the Filter reference see every later edit.
		/// </summary>
		private LogFilterRecord m_filter = new LogFilterRecord();

		public FilterControl()
		{
			InitializeComponent();

			// An empty date editor then reads back as DateTime.MinValue, which formToFilter treats
			// as "no bound on this side".
			m_boxFromDate.Properties.NullDate = DateTime.MinValue;
			m_boxToDate.Properties.NullDate = DateTime.MinValue;

			// The lists start empty and every criterion starts unchecked until a reader is
			// supplied.
			clearData();
			filterClear();
		}

		/// <summary>
		/// Disposes the designer container only on explicit disposal, then lets the base class
		/// release the control handles.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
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
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterControl));
            this.m_pnlControl = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_tabPages = new System.Windows.Forms.TabControl();
            this.m_tabGeneral = new System.Windows.Forms.TabPage();
            this.m_pnlGeneral2 = new System.Windows.Forms.Panel();
            this.m_boxLsnEnd = new System.Windows.Forms.TextBox();
            this.m_boxLsnBeg = new System.Windows.Forms.TextBox();
            this.m_lblLsnBeg = new System.Windows.Forms.Label();
            this.m_lblLsnEnd = new System.Windows.Forms.Label();
            this.m_chkLsns = new System.Windows.Forms.CheckBox();
            this.m_pnlGeneral1 = new System.Windows.Forms.Panel();
            this.m_lblFromDate = new System.Windows.Forms.Label();
            this.m_chkTrans = new System.Windows.Forms.CheckBox();
            this.m_chkPeriod = new System.Windows.Forms.CheckBox();
            this.m_lblTrans = new System.Windows.Forms.Label();
            this.m_boxToDate = new DevExpress.XtraEditors.DateEdit();
            this.m_lblToDate = new System.Windows.Forms.Label();
            this.m_boxFromDate = new DevExpress.XtraEditors.DateEdit();
            this.m_boxTrans = new System.Windows.Forms.TextBox();
            this.m_tabTable = new System.Windows.Forms.TabPage();
            this.m_pnlTables = new System.Windows.Forms.Panel();
            this.m_lblSlot = new System.Windows.Forms.Label();
            this.m_boxSlot = new System.Windows.Forms.TextBox();
            this.m_lblPage = new System.Windows.Forms.Label();
            this.m_boxPage = new System.Windows.Forms.TextBox();
            this.m_chkPages = new System.Windows.Forms.CheckBox();
            this.m_chkTables = new System.Windows.Forms.CheckBox();
            this.m_pnlTables1 = new System.Windows.Forms.Panel();
            this.m_boxTables = new System.Windows.Forms.CheckedListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_btnTablesSelectAll = new System.Windows.Forms.Button();
            this.m_btnTablesClearAll = new System.Windows.Forms.Button();
            this.m_tabOpers = new System.Windows.Forms.TabPage();
            this.m_pnlOpers = new System.Windows.Forms.Panel();
            this.m_chkOpersData = new System.Windows.Forms.CheckBox();
            this.m_chkOpers = new System.Windows.Forms.CheckBox();
            this.m_pnlOpers1 = new System.Windows.Forms.Panel();
            this.m_boxOpers = new System.Windows.Forms.CheckedListBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_btnOpersSelectAll = new System.Windows.Forms.Button();
            this.m_btnOpersClearAll = new System.Windows.Forms.Button();
            this.m_tabLogins = new System.Windows.Forms.TabPage();
            this.m_pnlLogins = new System.Windows.Forms.Panel();
            this.m_lblSpid = new System.Windows.Forms.Label();
            this.m_boxSpid = new System.Windows.Forms.TextBox();
            this.m_chkSpid = new System.Windows.Forms.CheckBox();
            this.m_chkLogins = new System.Windows.Forms.CheckBox();
            this.m_pnlLogins1 = new System.Windows.Forms.Panel();
            this.m_boxLogins = new System.Windows.Forms.CheckedListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.m_btnLoginsSelectAll = new System.Windows.Forms.Button();
            this.m_btnLoginsClearAll = new System.Windows.Forms.Button();
            this.m_tabUsers = new System.Windows.Forms.TabPage();
            this.m_pnlUsers = new System.Windows.Forms.Panel();
            this.m_chkUsers = new System.Windows.Forms.CheckBox();
            this.m_pnlUsers1 = new System.Windows.Forms.Panel();
            this.m_boxUsers = new System.Windows.Forms.CheckedListBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.m_btnUsersClearAll = new System.Windows.Forms.Button();
            this.m_btnUsersSelectAll = new System.Windows.Forms.Button();
            this.m_tabHost = new System.Windows.Forms.TabPage();
            this.m_pnlHosts = new System.Windows.Forms.Panel();
            this.m_chkHosts = new System.Windows.Forms.CheckBox();
            this.m_pnlHosts1 = new System.Windows.Forms.Panel();
            this.m_boxHosts = new System.Windows.Forms.CheckedListBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.m_btnHostsClearAll = new System.Windows.Forms.Button();
            this.m_btnHostsSelectAll = new System.Windows.Forms.Button();
            this.m_tabApps = new System.Windows.Forms.TabPage();
            this.m_pnlApps = new System.Windows.Forms.Panel();
            this.m_chkApps = new System.Windows.Forms.CheckBox();
            this.m_pnlApps1 = new System.Windows.Forms.Panel();
            this.m_boxApps = new System.Windows.Forms.CheckedListBox();
            this.panel6 = new System.Windows.Forms.Panel();
            this.m_btnAppsClearAll = new System.Windows.Forms.Button();
            this.m_btnAppsSelectAll = new System.Windows.Forms.Button();
            this.m_pnlButtons = new System.Windows.Forms.Panel();
            this.m_btnDefaults = new System.Windows.Forms.Button();
            this.m_btnApply = new System.Windows.Forms.Button();
            this.m_btnClear = new System.Windows.Forms.Button();
            this.m_pnlControl.SuspendLayout();
            this.m_tabPages.SuspendLayout();
            this.m_tabGeneral.SuspendLayout();
            this.m_pnlGeneral2.SuspendLayout();
            this.m_pnlGeneral1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxToDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxFromDate.Properties)).BeginInit();
            this.m_tabTable.SuspendLayout();
            this.m_pnlTables.SuspendLayout();
            this.m_pnlTables1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.m_tabOpers.SuspendLayout();
            this.m_pnlOpers.SuspendLayout();
            this.m_pnlOpers1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.m_tabLogins.SuspendLayout();
            this.m_pnlLogins.SuspendLayout();
            this.m_pnlLogins1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.m_tabUsers.SuspendLayout();
            this.m_pnlUsers.SuspendLayout();
            this.m_pnlUsers1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.m_tabHost.SuspendLayout();
            this.m_pnlHosts.SuspendLayout();
            this.m_pnlHosts1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.m_tabApps.SuspendLayout();
            this.m_pnlApps.SuspendLayout();
            this.m_pnlApps1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.m_pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_pnlControl
            // 
            this.m_pnlControl.Controls.Add(this.m_tabPages);
            this.m_pnlControl.Controls.Add(this.m_pnlButtons);
            resources.ApplyResources(this.m_pnlControl, "m_pnlControl");
            this.m_pnlControl.Name = "m_pnlControl";
            this.m_pnlControl.ShowBorder = false;
            this.m_pnlControl.ShowEdge = false;
            // 
            // m_tabPages
            // 
            this.m_tabPages.Controls.Add(this.m_tabGeneral);
            this.m_tabPages.Controls.Add(this.m_tabTable);
            this.m_tabPages.Controls.Add(this.m_tabOpers);
            this.m_tabPages.Controls.Add(this.m_tabLogins);
            this.m_tabPages.Controls.Add(this.m_tabUsers);
            this.m_tabPages.Controls.Add(this.m_tabHost);
            this.m_tabPages.Controls.Add(this.m_tabApps);
            resources.ApplyResources(this.m_tabPages, "m_tabPages");
            this.m_tabPages.Name = "m_tabPages";
            this.m_tabPages.SelectedIndex = 0;
            // 
            // m_tabGeneral
            // 
            resources.ApplyResources(this.m_tabGeneral, "m_tabGeneral");
            this.m_tabGeneral.Controls.Add(this.m_pnlGeneral2);
            this.m_tabGeneral.Controls.Add(this.m_pnlGeneral1);
            this.m_tabGeneral.Name = "m_tabGeneral";
            this.m_tabGeneral.Resize += new System.EventHandler(this.m_tabGeneral_Resize);
            // 
            // m_pnlGeneral2
            // 
            resources.ApplyResources(this.m_pnlGeneral2, "m_pnlGeneral2");
            this.m_pnlGeneral2.Controls.Add(this.m_boxLsnEnd);
            this.m_pnlGeneral2.Controls.Add(this.m_boxLsnBeg);
            this.m_pnlGeneral2.Controls.Add(this.m_lblLsnBeg);
            this.m_pnlGeneral2.Controls.Add(this.m_lblLsnEnd);
            this.m_pnlGeneral2.Controls.Add(this.m_chkLsns);
            this.m_pnlGeneral2.Name = "m_pnlGeneral2";
            // 
            // m_boxLsnEnd
            // 
            resources.ApplyResources(this.m_boxLsnEnd, "m_boxLsnEnd");
            this.m_boxLsnEnd.Name = "m_boxLsnEnd";
            // 
            // m_boxLsnBeg
            // 
            resources.ApplyResources(this.m_boxLsnBeg, "m_boxLsnBeg");
            this.m_boxLsnBeg.Name = "m_boxLsnBeg";
            // 
            // m_lblLsnBeg
            // 
            resources.ApplyResources(this.m_lblLsnBeg, "m_lblLsnBeg");
            this.m_lblLsnBeg.Name = "m_lblLsnBeg";
            // 
            // m_lblLsnEnd
            // 
            resources.ApplyResources(this.m_lblLsnEnd, "m_lblLsnEnd");
            this.m_lblLsnEnd.Name = "m_lblLsnEnd";
            // 
            // m_chkLsns
            // 
            resources.ApplyResources(this.m_chkLsns, "m_chkLsns");
            this.m_chkLsns.Name = "m_chkLsns";
            this.m_chkLsns.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlGeneral1
            // 
            resources.ApplyResources(this.m_pnlGeneral1, "m_pnlGeneral1");
            this.m_pnlGeneral1.Controls.Add(this.m_lblFromDate);
            this.m_pnlGeneral1.Controls.Add(this.m_chkTrans);
            this.m_pnlGeneral1.Controls.Add(this.m_chkPeriod);
            this.m_pnlGeneral1.Controls.Add(this.m_lblTrans);
            this.m_pnlGeneral1.Controls.Add(this.m_boxToDate);
            this.m_pnlGeneral1.Controls.Add(this.m_lblToDate);
            this.m_pnlGeneral1.Controls.Add(this.m_boxFromDate);
            this.m_pnlGeneral1.Controls.Add(this.m_boxTrans);
            this.m_pnlGeneral1.Name = "m_pnlGeneral1";
            // 
            // m_lblFromDate
            // 
            resources.ApplyResources(this.m_lblFromDate, "m_lblFromDate");
            this.m_lblFromDate.Name = "m_lblFromDate";
            // 
            // m_chkTrans
            // 
            resources.ApplyResources(this.m_chkTrans, "m_chkTrans");
            this.m_chkTrans.Name = "m_chkTrans";
            this.m_chkTrans.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_chkPeriod
            // 
            resources.ApplyResources(this.m_chkPeriod, "m_chkPeriod");
            this.m_chkPeriod.Name = "m_chkPeriod";
            this.m_chkPeriod.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_lblTrans
            // 
            resources.ApplyResources(this.m_lblTrans, "m_lblTrans");
            this.m_lblTrans.Name = "m_lblTrans";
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
            this.m_boxToDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.m_boxToDate.Properties.Mask.EditMask = resources.GetString("m_boxToDate.Properties.Mask.EditMask");
            this.m_boxToDate.Properties.NullText = resources.GetString("m_boxToDate.Properties.NullText");
            this.m_boxToDate.EditValueChanged += new System.EventHandler(this.m_boxToDate_EditValueChanged);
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
            this.m_boxFromDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.m_boxFromDate.Properties.DisplayFormat.FormatString = "G";
            this.m_boxFromDate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_boxFromDate.Properties.EditFormat.FormatString = "G";
            this.m_boxFromDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_boxFromDate.Properties.Mask.EditMask = resources.GetString("m_boxFromDate.Properties.Mask.EditMask");
            this.m_boxFromDate.Properties.NullText = resources.GetString("m_boxFromDate.Properties.NullText");
            this.m_boxFromDate.Properties.ValidateOnEnterKey = true;
            // 
            // m_boxTrans
            // 
            resources.ApplyResources(this.m_boxTrans, "m_boxTrans");
            this.m_boxTrans.Name = "m_boxTrans";
            // 
            // m_tabTable
            // 
            this.m_tabTable.Controls.Add(this.m_pnlTables);
            this.m_tabTable.Controls.Add(this.m_pnlTables1);
            resources.ApplyResources(this.m_tabTable, "m_tabTable");
            this.m_tabTable.Name = "m_tabTable";
            this.m_tabTable.Resize += new System.EventHandler(this.m_tabTable_Resize);
            // 
            // m_pnlTables
            // 
            resources.ApplyResources(this.m_pnlTables, "m_pnlTables");
            this.m_pnlTables.Controls.Add(this.m_lblSlot);
            this.m_pnlTables.Controls.Add(this.m_boxSlot);
            this.m_pnlTables.Controls.Add(this.m_lblPage);
            this.m_pnlTables.Controls.Add(this.m_boxPage);
            this.m_pnlTables.Controls.Add(this.m_chkPages);
            this.m_pnlTables.Controls.Add(this.m_chkTables);
            this.m_pnlTables.Name = "m_pnlTables";
            // 
            // m_lblSlot
            // 
            resources.ApplyResources(this.m_lblSlot, "m_lblSlot");
            this.m_lblSlot.Name = "m_lblSlot";
            // 
            // m_boxSlot
            // 
            resources.ApplyResources(this.m_boxSlot, "m_boxSlot");
            this.m_boxSlot.Name = "m_boxSlot";
            // 
            // m_lblPage
            // 
            resources.ApplyResources(this.m_lblPage, "m_lblPage");
            this.m_lblPage.Name = "m_lblPage";
            // 
            // m_boxPage
            // 
            resources.ApplyResources(this.m_boxPage, "m_boxPage");
            this.m_boxPage.Name = "m_boxPage";
            // 
            // m_chkPages
            // 
            resources.ApplyResources(this.m_chkPages, "m_chkPages");
            this.m_chkPages.Name = "m_chkPages";
            this.m_chkPages.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_chkTables
            // 
            resources.ApplyResources(this.m_chkTables, "m_chkTables");
            this.m_chkTables.Name = "m_chkTables";
            this.m_chkTables.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlTables1
            // 
            resources.ApplyResources(this.m_pnlTables1, "m_pnlTables1");
            this.m_pnlTables1.Controls.Add(this.m_boxTables);
            this.m_pnlTables1.Controls.Add(this.panel1);
            this.m_pnlTables1.Name = "m_pnlTables1";
            // 
            // m_boxTables
            // 
            resources.ApplyResources(this.m_boxTables, "m_boxTables");
            this.m_boxTables.CheckOnClick = true;
            this.m_boxTables.Name = "m_boxTables";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.m_btnTablesSelectAll);
            this.panel1.Controls.Add(this.m_btnTablesClearAll);
            this.panel1.Name = "panel1";
            // 
            // m_btnTablesSelectAll
            // 
            resources.ApplyResources(this.m_btnTablesSelectAll, "m_btnTablesSelectAll");
            this.m_btnTablesSelectAll.Name = "m_btnTablesSelectAll";
            this.m_btnTablesSelectAll.Click += new System.EventHandler(this.m_btnTablesSelectAll_Click);
            // 
            // m_btnTablesClearAll
            // 
            resources.ApplyResources(this.m_btnTablesClearAll, "m_btnTablesClearAll");
            this.m_btnTablesClearAll.Name = "m_btnTablesClearAll";
            this.m_btnTablesClearAll.Click += new System.EventHandler(this.m_btnTablesClearAll_Click);
            // 
            // m_tabOpers
            // 
            this.m_tabOpers.Controls.Add(this.m_pnlOpers);
            this.m_tabOpers.Controls.Add(this.m_pnlOpers1);
            resources.ApplyResources(this.m_tabOpers, "m_tabOpers");
            this.m_tabOpers.Name = "m_tabOpers";
            this.m_tabOpers.Resize += new System.EventHandler(this.m_tabOpers_Resize);
            // 
            // m_pnlOpers
            // 
            resources.ApplyResources(this.m_pnlOpers, "m_pnlOpers");
            this.m_pnlOpers.Controls.Add(this.m_chkOpersData);
            this.m_pnlOpers.Controls.Add(this.m_chkOpers);
            this.m_pnlOpers.Name = "m_pnlOpers";
            // 
            // m_chkOpersData
            // 
            resources.ApplyResources(this.m_chkOpersData, "m_chkOpersData");
            this.m_chkOpersData.Name = "m_chkOpersData";
            this.m_chkOpersData.CheckedChanged += new System.EventHandler(this.m_chkOpersData_CheckedChanged);
            // 
            // m_chkOpers
            // 
            resources.ApplyResources(this.m_chkOpers, "m_chkOpers");
            this.m_chkOpers.Name = "m_chkOpers";
            this.m_chkOpers.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlOpers1
            // 
            resources.ApplyResources(this.m_pnlOpers1, "m_pnlOpers1");
            this.m_pnlOpers1.Controls.Add(this.m_boxOpers);
            this.m_pnlOpers1.Controls.Add(this.panel2);
            this.m_pnlOpers1.Name = "m_pnlOpers1";
            // 
            // m_boxOpers
            // 
            resources.ApplyResources(this.m_boxOpers, "m_boxOpers");
            this.m_boxOpers.CheckOnClick = true;
            this.m_boxOpers.Name = "m_boxOpers";
            this.m_boxOpers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.m_boxOpers_ItemCheck);
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.m_btnOpersSelectAll);
            this.panel2.Controls.Add(this.m_btnOpersClearAll);
            this.panel2.Name = "panel2";
            // 
            // m_btnOpersSelectAll
            // 
            resources.ApplyResources(this.m_btnOpersSelectAll, "m_btnOpersSelectAll");
            this.m_btnOpersSelectAll.Name = "m_btnOpersSelectAll";
            this.m_btnOpersSelectAll.Click += new System.EventHandler(this.m_btnOpersSelectAll_Click);
            // 
            // m_btnOpersClearAll
            // 
            resources.ApplyResources(this.m_btnOpersClearAll, "m_btnOpersClearAll");
            this.m_btnOpersClearAll.Name = "m_btnOpersClearAll";
            this.m_btnOpersClearAll.Click += new System.EventHandler(this.m_btnOpersClearAll_Click);
            // 
            // m_tabLogins
            // 
            this.m_tabLogins.Controls.Add(this.m_pnlLogins);
            this.m_tabLogins.Controls.Add(this.m_pnlLogins1);
            resources.ApplyResources(this.m_tabLogins, "m_tabLogins");
            this.m_tabLogins.Name = "m_tabLogins";
            this.m_tabLogins.Resize += new System.EventHandler(this.m_tabLogins_Resize);
            // 
            // m_pnlLogins
            // 
            resources.ApplyResources(this.m_pnlLogins, "m_pnlLogins");
            this.m_pnlLogins.Controls.Add(this.m_lblSpid);
            this.m_pnlLogins.Controls.Add(this.m_boxSpid);
            this.m_pnlLogins.Controls.Add(this.m_chkSpid);
            this.m_pnlLogins.Controls.Add(this.m_chkLogins);
            this.m_pnlLogins.Name = "m_pnlLogins";
            // 
            // m_lblSpid
            // 
            resources.ApplyResources(this.m_lblSpid, "m_lblSpid");
            this.m_lblSpid.Name = "m_lblSpid";
            // 
            // m_boxSpid
            // 
            resources.ApplyResources(this.m_boxSpid, "m_boxSpid");
            this.m_boxSpid.Name = "m_boxSpid";
            // 
            // m_chkSpid
            // 
            resources.ApplyResources(this.m_chkSpid, "m_chkSpid");
            this.m_chkSpid.Name = "m_chkSpid";
            this.m_chkSpid.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_chkLogins
            // 
            resources.ApplyResources(this.m_chkLogins, "m_chkLogins");
            this.m_chkLogins.Name = "m_chkLogins";
            this.m_chkLogins.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlLogins1
            // 
            resources.ApplyResources(this.m_pnlLogins1, "m_pnlLogins1");
            this.m_pnlLogins1.Controls.Add(this.m_boxLogins);
            this.m_pnlLogins1.Controls.Add(this.panel3);
            this.m_pnlLogins1.Name = "m_pnlLogins1";
            // 
            // m_boxLogins
            // 
            resources.ApplyResources(this.m_boxLogins, "m_boxLogins");
            this.m_boxLogins.CheckOnClick = true;
            this.m_boxLogins.Name = "m_boxLogins";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.m_btnLoginsSelectAll);
            this.panel3.Controls.Add(this.m_btnLoginsClearAll);
            this.panel3.Name = "panel3";
            // 
            // m_btnLoginsSelectAll
            // 
            resources.ApplyResources(this.m_btnLoginsSelectAll, "m_btnLoginsSelectAll");
            this.m_btnLoginsSelectAll.Name = "m_btnLoginsSelectAll";
            this.m_btnLoginsSelectAll.Click += new System.EventHandler(this.m_btnLoginsSelectAll_Click);
            // 
            // m_btnLoginsClearAll
            // 
            resources.ApplyResources(this.m_btnLoginsClearAll, "m_btnLoginsClearAll");
            this.m_btnLoginsClearAll.Name = "m_btnLoginsClearAll";
            this.m_btnLoginsClearAll.Click += new System.EventHandler(this.m_btnLoginsClearAll_Click);
            // 
            // m_tabUsers
            // 
            this.m_tabUsers.Controls.Add(this.m_pnlUsers);
            this.m_tabUsers.Controls.Add(this.m_pnlUsers1);
            resources.ApplyResources(this.m_tabUsers, "m_tabUsers");
            this.m_tabUsers.Name = "m_tabUsers";
            this.m_tabUsers.Resize += new System.EventHandler(this.m_tabUsers_Resize);
            // 
            // m_pnlUsers
            // 
            resources.ApplyResources(this.m_pnlUsers, "m_pnlUsers");
            this.m_pnlUsers.Controls.Add(this.m_chkUsers);
            this.m_pnlUsers.Name = "m_pnlUsers";
            // 
            // m_chkUsers
            // 
            resources.ApplyResources(this.m_chkUsers, "m_chkUsers");
            this.m_chkUsers.Name = "m_chkUsers";
            this.m_chkUsers.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlUsers1
            // 
            resources.ApplyResources(this.m_pnlUsers1, "m_pnlUsers1");
            this.m_pnlUsers1.Controls.Add(this.m_boxUsers);
            this.m_pnlUsers1.Controls.Add(this.panel4);
            this.m_pnlUsers1.Name = "m_pnlUsers1";
            // 
            // m_boxUsers
            // 
            resources.ApplyResources(this.m_boxUsers, "m_boxUsers");
            this.m_boxUsers.CheckOnClick = true;
            this.m_boxUsers.Name = "m_boxUsers";
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.m_btnUsersClearAll);
            this.panel4.Controls.Add(this.m_btnUsersSelectAll);
            this.panel4.Name = "panel4";
            // 
            // m_btnUsersClearAll
            // 
            resources.ApplyResources(this.m_btnUsersClearAll, "m_btnUsersClearAll");
            this.m_btnUsersClearAll.Name = "m_btnUsersClearAll";
            this.m_btnUsersClearAll.Click += new System.EventHandler(this.m_btnUsersClearAll_Click);
            // 
            // m_btnUsersSelectAll
            // 
            resources.ApplyResources(this.m_btnUsersSelectAll, "m_btnUsersSelectAll");
            this.m_btnUsersSelectAll.Name = "m_btnUsersSelectAll";
            this.m_btnUsersSelectAll.Click += new System.EventHandler(this.m_btnUsersSelectAll_Click);
            // 
            // m_tabHost
            // 
            this.m_tabHost.Controls.Add(this.m_pnlHosts);
            this.m_tabHost.Controls.Add(this.m_pnlHosts1);
            resources.ApplyResources(this.m_tabHost, "m_tabHost");
            this.m_tabHost.Name = "m_tabHost";
            this.m_tabHost.Resize += new System.EventHandler(this.m_tabHost_Resize);
            // 
            // m_pnlHosts
            // 
            resources.ApplyResources(this.m_pnlHosts, "m_pnlHosts");
            this.m_pnlHosts.Controls.Add(this.m_chkHosts);
            this.m_pnlHosts.Name = "m_pnlHosts";
            // 
            // m_chkHosts
            // 
            resources.ApplyResources(this.m_chkHosts, "m_chkHosts");
            this.m_chkHosts.Name = "m_chkHosts";
            this.m_chkHosts.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlHosts1
            // 
            resources.ApplyResources(this.m_pnlHosts1, "m_pnlHosts1");
            this.m_pnlHosts1.Controls.Add(this.m_boxHosts);
            this.m_pnlHosts1.Controls.Add(this.panel5);
            this.m_pnlHosts1.Name = "m_pnlHosts1";
            // 
            // m_boxHosts
            // 
            resources.ApplyResources(this.m_boxHosts, "m_boxHosts");
            this.m_boxHosts.CheckOnClick = true;
            this.m_boxHosts.Name = "m_boxHosts";
            // 
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Controls.Add(this.m_btnHostsClearAll);
            this.panel5.Controls.Add(this.m_btnHostsSelectAll);
            this.panel5.Name = "panel5";
            // 
            // m_btnHostsClearAll
            // 
            resources.ApplyResources(this.m_btnHostsClearAll, "m_btnHostsClearAll");
            this.m_btnHostsClearAll.Name = "m_btnHostsClearAll";
            this.m_btnHostsClearAll.Click += new System.EventHandler(this.m_btnHostsClearAll_Click);
            // 
            // m_btnHostsSelectAll
            // 
            resources.ApplyResources(this.m_btnHostsSelectAll, "m_btnHostsSelectAll");
            this.m_btnHostsSelectAll.Name = "m_btnHostsSelectAll";
            this.m_btnHostsSelectAll.Click += new System.EventHandler(this.m_btnHostsSelectAll_Click);
            // 
            // m_tabApps
            // 
            this.m_tabApps.Controls.Add(this.m_pnlApps);
            this.m_tabApps.Controls.Add(this.m_pnlApps1);
            resources.ApplyResources(this.m_tabApps, "m_tabApps");
            this.m_tabApps.Name = "m_tabApps";
            this.m_tabApps.Resize += new System.EventHandler(this.m_tabApps_Resize);
            // 
            // m_pnlApps
            // 
            resources.ApplyResources(this.m_pnlApps, "m_pnlApps");
            this.m_pnlApps.Controls.Add(this.m_chkApps);
            this.m_pnlApps.Name = "m_pnlApps";
            // 
            // m_chkApps
            // 
            resources.ApplyResources(this.m_chkApps, "m_chkApps");
            this.m_chkApps.Name = "m_chkApps";
            this.m_chkApps.CheckedChanged += new System.EventHandler(this.checkedChanged);
            // 
            // m_pnlApps1
            // 
            resources.ApplyResources(this.m_pnlApps1, "m_pnlApps1");
            this.m_pnlApps1.Controls.Add(this.m_boxApps);
            this.m_pnlApps1.Controls.Add(this.panel6);
            this.m_pnlApps1.Name = "m_pnlApps1";
            // 
            // m_boxApps
            // 
            resources.ApplyResources(this.m_boxApps, "m_boxApps");
            this.m_boxApps.CheckOnClick = true;
            this.m_boxApps.Name = "m_boxApps";
            // 
            // panel6
            // 
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Controls.Add(this.m_btnAppsClearAll);
            this.panel6.Controls.Add(this.m_btnAppsSelectAll);
            this.panel6.Name = "panel6";
            // 
            // m_btnAppsClearAll
            // 
            resources.ApplyResources(this.m_btnAppsClearAll, "m_btnAppsClearAll");
            this.m_btnAppsClearAll.Name = "m_btnAppsClearAll";
            this.m_btnAppsClearAll.Click += new System.EventHandler(this.m_btnAppsClearAll_Click);
            // 
            // m_btnAppsSelectAll
            // 
            resources.ApplyResources(this.m_btnAppsSelectAll, "m_btnAppsSelectAll");
            this.m_btnAppsSelectAll.Name = "m_btnAppsSelectAll";
            this.m_btnAppsSelectAll.Click += new System.EventHandler(this.m_btnAppsSelectAll_Click);
            // 
            // m_pnlButtons
            // 
            this.m_pnlButtons.Controls.Add(this.m_btnDefaults);
            this.m_pnlButtons.Controls.Add(this.m_btnApply);
            this.m_pnlButtons.Controls.Add(this.m_btnClear);
            resources.ApplyResources(this.m_pnlButtons, "m_pnlButtons");
            this.m_pnlButtons.Name = "m_pnlButtons";
            // 
            // m_btnDefaults
            // 
            resources.ApplyResources(this.m_btnDefaults, "m_btnDefaults");
            this.m_btnDefaults.Name = "m_btnDefaults";
            this.m_btnDefaults.Click += new System.EventHandler(this.m_btnDefaults_Click);
            // 
            // m_btnApply
            // 
            resources.ApplyResources(this.m_btnApply, "m_btnApply");
            this.m_btnApply.Name = "m_btnApply";
            this.m_btnApply.Click += new System.EventHandler(this.m_btnApply_Click);
            // 
            // m_btnClear
            // 
            resources.ApplyResources(this.m_btnClear, "m_btnClear");
            this.m_btnClear.Name = "m_btnClear";
            this.m_btnClear.Click += new System.EventHandler(this.m_btnClear_Click);
            // 
            // FilterControl
            // 
            this.Controls.Add(this.m_pnlControl);
            this.Name = "FilterControl";
            resources.ApplyResources(this, "$this");
            this.m_pnlControl.ResumeLayout(false);
            this.m_tabPages.ResumeLayout(false);
            this.m_tabGeneral.ResumeLayout(false);
            this.m_pnlGeneral2.ResumeLayout(false);
            this.m_pnlGeneral2.PerformLayout();
            this.m_pnlGeneral1.ResumeLayout(false);
            this.m_pnlGeneral1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxToDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxFromDate.Properties)).EndInit();
            this.m_tabTable.ResumeLayout(false);
            this.m_pnlTables.ResumeLayout(false);
            this.m_pnlTables.PerformLayout();
            this.m_pnlTables1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.m_tabOpers.ResumeLayout(false);
            this.m_pnlOpers.ResumeLayout(false);
            this.m_pnlOpers.PerformLayout();
            this.m_pnlOpers1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.m_tabLogins.ResumeLayout(false);
            this.m_pnlLogins.ResumeLayout(false);
            this.m_pnlLogins.PerformLayout();
            this.m_pnlLogins1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.m_tabUsers.ResumeLayout(false);
            this.m_pnlUsers.ResumeLayout(false);
            this.m_pnlUsers.PerformLayout();
            this.m_pnlUsers1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.m_tabHost.ResumeLayout(false);
            this.m_pnlHosts.ResumeLayout(false);
            this.m_pnlHosts.PerformLayout();
            this.m_pnlHosts1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.m_tabApps.ResumeLayout(false);
            this.m_pnlApps.ResumeLayout(false);
            this.m_pnlApps.PerformLayout();
            this.m_pnlApps1.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.m_pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns the live record, so callers must not keep it expecting it to stay unchanged.
		/// </summary>
		public LogFilterRecord Filter
		{
			get { return m_filter; }
		}

		/// <summary>
		/// Changes the Tables tab caption, the checkbox caption and the filter Mode, but does not
		/// rebuild m_boxOpers. Set it before ResetReader so that loadData creates items of the
		/// matching type.
		/// </summary>
		public bool DMLMode
		{
			get { return m_dmlMode; }
			set
			{
				m_dmlMode = value;

				if( m_dmlMode )
				{
					m_tabTable.Text = Settings.GetString("Filter_TabObjects");
					m_chkTables.Text = Settings.GetString("Filter_ChkObjects");

					m_filter.Mode = LogFilterRecord.FilterMode.Command;
				}					
				else
				{
					m_tabTable.Text = Settings.GetString("Filter_TabTables");
					m_chkTables.Text = Settings.GetString("Filter_ChkTables");

					m_filter.Mode = LogFilterRecord.FilterMode.Operation;
				}					
			}
		}

		public bool TableViewMode
		{
			get { return m_tvMode; }
			set
			{
				// Acts only on a real change. Turning the mode on removes the Tables tab and hides
				// m_chkOpersData. Turning it off only updates the flag.
				if( value != m_tvMode )
				{
					m_tvMode = value;

					if( m_tvMode == true )
					{
						m_tabPages.TabPages.Remove(m_tabTable);
						m_chkOpersData.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// With a null reader and a non-refresh reason, the lists and every criterion are cleared
		/// without raising FilterChanged. A refresh with a null reader changes nothing on screen.
		/// </summary>
		public void ResetReader(LogReaderSQL reader, ResetDataReason reason)
		{
			m_reader = reader;

			if( m_reader == null )
			{
				if( reason != ResetDataReason.Refresh )
				{
					clearData();
					filterClear();
				}
			}
			else
			{
				// A non-refresh reason rebuilds every list from the reader. Refresh goes to
				// updateData, whose body is empty, so the current items and checks stay as they
				// are.
				if( reason != ResetDataReason.Refresh )
					loadData();
				else
					updateData();
			}
		}

		/// <summary>
		/// Delegates to updateData, which does nothing in this class.
		/// </summary>
		public void UpdateReader()
		{
			updateData();
		}

		public void FilterClear()
		{
			// Both branches reset the record and the form the same way. FilterChanged fires only
			// when the record had a criterion set, so listeners are not told about a clear that
			// changed nothing.
			if( m_filter.IsClear == false )
			{
				filterClear();
				filterToForm();

				OnFilterChanged(EventArgs.Empty);
			}
			else
			{
				filterClear();
				filterToForm();
			}
		}

		/// <summary>
		/// Reads the whole form into m_filter, then always raises FilterChanged, even when nothing
		/// differs from the last apply.
		/// </summary>
		public void FilterApply()
		{
			formToFilter();

			OnFilterChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Unlike FilterClear, raises FilterChanged whether or not the record was already clear.
		/// </summary>
		public void FilterDefaults()
		{
			filterDefaults();

			OnFilterChanged(EventArgs.Empty);
		}

		public void SetFilter(LogFilterRecord filter)
		{
			// A null argument clears the current record in place instead of storing null, so
			// m_filter is never null. A non-null argument is adopted by reference.
			if( filter == null )
			{
				m_filter.Clear();
			}
			else
			{
				m_filter = filter;
			}

			filterToForm();
			OnFilterChanged(EventArgs.Empty);
		}

		public event System.EventHandler FilterChanged;

		private void filterClear()
		{
			// Each unchecked box below raises checkedChanged only if its state actually changes.
			// The final applyChecks covers boxes that were already off, such as at construction,
			// so their inputs still end up disabled and emptied.
			m_filter.Clear();

			m_chkPeriod.Checked = false;
			m_chkTrans.Checked = false;
			m_chkLsns.Checked = false;
			m_chkTables.Checked = false;
			m_chkPages.Checked = false;
			m_chkOpers.Checked = false;
			// Unchecking m_chkOpersData has no side effect, because its handler acts only when the
			// box becomes ticked.
			m_chkOpersData.Checked = false;
			m_chkLogins.Checked = false;
			m_chkSpid.Checked = false;
			m_chkUsers.Checked = false;
			m_chkHosts.Checked = false;
			m_chkApps.Checked = false;

			applyChecks();
		}

		private void formToFilter()
		{
			// Starts from a cleared record, so every group that is not ticked leaves its criterion
			// at the cleared values.
			m_filter.Clear();

			if( m_chkPeriod.Checked )
			{
				m_filter.CheckDates = true;
				// Example: a from-date of 1 Jan with an empty to-date sets DateBeg only. DateEnd
				// keeps whatever Clear gave it.
				if( m_boxFromDate.DateTime != DateTime.MinValue )
				{
					m_filter.DateBeg = m_boxFromDate.DateTime;
				}
				if( m_boxToDate.DateTime != DateTime.MinValue )
				{
					m_filter.DateEnd = m_boxToDate.DateTime;
				}
			}
			if( m_chkTrans.Checked )
			{
				m_filter.CheckTransaction = true;
				// The trimmed ID is stored even when the box is empty; there is no check for blank
				// text.
				m_filter.TransactionID = m_boxTrans.Text.Trim();
			}
			if( m_chkLsns.Checked )
			{
				m_filter.CheckLSN = true;
				// An empty box leaves that LSN bound unset. Otherwise createLsn normalises the
				// text and may yield null if LogLSN rejects it.
				if( m_boxLsnBeg.Text.Trim() != string.Empty )
				{
					m_filter.LSNBeg = createLsn(m_boxLsnBeg.Text.Trim());
				}
				if( m_boxLsnEnd.Text.Trim() != string.Empty )
				{
					m_filter.LSNEnd = createLsn(m_boxLsnEnd.Text.Trim());
				}
			}
			if( m_chkTables.Checked )
			{
				m_filter.CheckTables = true;
				// The names of checked items, trimmed. An empty array results when the group is
				// ticked but nothing in the list is checked.
				m_filter.Tables = checksToStrings(m_boxTables);
			}
			if( m_chkPages.Checked )
			{
				m_filter.CheckPages = true;
				m_filter.PageID = m_boxPage.Text.Trim();
				m_filter.SlotID = m_boxSlot.Text.Trim();
			}
			if( m_dmlMode == true )
			{
				if( m_chkOpers.Checked )
				{
					m_filter.CheckCommands = true;
					ArrayList commandTypes = new ArrayList();
					// In DML mode the list items are LogCommandName wrappers, so each one's Value
					// is unwrapped to a LogCommandType.
					foreach( LogCommandName value in m_boxOpers.CheckedItems )
						commandTypes.Add(value.Value);
					m_filter.Commands = (LogCommandType[])commandTypes.ToArray(typeof(LogCommandType));
				}
			}
			else
			{
				if( m_chkOpers.Checked )
				{
					m_filter.CheckOperations = true;
					ArrayList operationTypes = new ArrayList();
					foreach( LogOperation value in m_boxOpers.CheckedItems )
						operationTypes.Add(value);
					m_filter.Operations = (LogOperation[])operationTypes.ToArray(typeof(LogOperation));
				}
			}
			if( m_chkLogins.Checked )
			{
				m_filter.CheckLogins = true;
				m_filter.Logins = checksToStrings(m_boxLogins);
			}
			if( m_chkSpid.Checked )
			{
				m_filter.CheckSpids = true;

				// Example: "12; 7,abc,,0" splits on ';' and ',' into "12", " 7", "abc", "" and
				// "0". The empty part is skipped, "abc" fails TryParse, and 0 fails the
				// greater-than-zero test. int.TryParse accepts the leading space, so the result is
				// [12, 7].
				string[] spids = m_boxSpid.Text.Split(new char[]{';', ','});
				ArrayList list = new ArrayList();

				for( int i = 0; i < spids.Length; i++ )
				{
					if( spids[i].Trim() != string.Empty )
					{
						// TryParse reports bad text through its return value. The catch logs any
						// other exception through Settings.WriteLog and moves on to the next
						// entry.
						try
						{
							int value;
							if( int.TryParse(spids[i], out value) == true )
							{
								if( value > 0 )
									list.Add(value);
							}
						}
						catch( Exception ex )
						{
							Settings.WriteLog(ex, false);
							continue;
						}
					}
				}

				m_filter.Spids = (int[])list.ToArray(typeof(int));
			}
			if( m_chkUsers.Checked )
			{
				m_filter.CheckUsers = true;
				m_filter.Users = checksToStrings(m_boxUsers);
			}
			if( m_chkHosts.Checked )
			{
				m_filter.CheckHosts = true;
				m_filter.Hosts = checksToStrings(m_boxHosts);
			}
			if( m_chkApps.Checked )
			{
				m_filter.CheckApplications = true;
				m_filter.Applications = checksToStrings(m_boxApps);
			}
		}

		private void filterToForm()
		{
			// Assigning Checked raises checkedChanged when the state changes, which runs
			// applyChecks. Unticking a group therefore empties its text boxes, and the values
			// below are written only for groups that are on.
			m_chkPeriod.Checked = m_filter.CheckDates;
			if( m_filter.CheckDates == true )
			{
				// The two sentinels are read differently: DateBeg equal to DateTime.MinValue and
				// DateEnd equal to DateTime.MaxValue are each shown as an empty editor.
				if( m_filter.DateBeg == DateTime.MinValue )
				{
					m_boxFromDate.EditValue = DBNull.Value;
				}
				else
				{
					m_boxFromDate.EditValue = m_filter.DateBeg;
				}

				if( m_filter.DateEnd == DateTime.MaxValue )
				{
					m_boxToDate.EditValue = DBNull.Value;
				}
				else
				{
					m_boxToDate.EditValue = m_filter.DateEnd;
				}
			}
			m_chkTrans.Checked = m_filter.CheckTransaction;
			if( m_filter.CheckTransaction == true )
			{
				m_boxTrans.Text = m_filter.TransactionID;
			}

			m_chkLsns.Checked = m_filter.CheckLSN;
			if( m_filter.CheckLSN == true )
			{
				if( m_filter.LSNBeg != null )
				{
					// LogLSN.ToString supplies the text, which formToFilter later parses back
					// through createLsn.
					m_boxLsnBeg.Text = m_filter.LSNBeg.ToString();
				}
				else
				{
					m_boxLsnBeg.Text = string.Empty; 
				}

				if( m_filter.LSNEnd != null )
				{
					m_boxLsnEnd.Text = m_filter.LSNEnd.ToString();
				}
				else
				{
					m_boxLsnEnd.Text = string.Empty; 
				}
			}

			m_chkTables.Checked = m_filter.CheckTables;
			if( m_filter.CheckTables == true )
			{
				// Matching in checkByStrings is exact and case-sensitive, so a saved name that
				// differs only in case leaves its item unchecked.
				checkByStrings(m_boxTables, m_filter.Tables);
			}

			m_chkPages.Checked = m_filter.CheckPages;
			if( m_filter.CheckPages == true )
			{
				m_boxPage.Text = m_filter.PageID;
				m_boxSlot.Text = m_filter.SlotID;
			}

			if( m_dmlMode == true )
			{
				m_chkOpers.Checked = m_filter.CheckCommands;
				if( m_filter.CheckCommands == true )
				{
					// Every item is set explicitly: checked if its command is in the record,
					// unchecked otherwise. Each SetItemChecked raises ItemCheck, which also
					// recomputes m_chkOpersData.
					LogCommandType[] opers = m_filter.Commands;	
					for( int i = 0; i < m_boxOpers.Items.Count; i++ )
					{
						LogCommandType oper = ((LogCommandName)m_boxOpers.Items[i]).Value;
						if( Array.IndexOf(opers, oper) >= 0 )
						{
							m_boxOpers.SetItemChecked(i, true);
						}
						else
						{
							m_boxOpers.SetItemChecked(i, false);
						}
					}
				}
			}
			else
			{
				m_chkOpers.Checked = m_filter.CheckOperations;
				if( m_filter.CheckOperations == true )
				{
					LogOperation[] opers = m_filter.Operations;	
					for( int i = 0; i < m_boxOpers.Items.Count; i++ )
					{
						// In non-DML mode the items are the enum values themselves, so they can be
						// cast and compared directly.
						LogOperation oper = (LogOperation)m_boxOpers.Items[i];
						if( Array.IndexOf(opers, oper) >= 0 )
						{
							m_boxOpers.SetItemChecked(i, true);
						}
						else
						{
							m_boxOpers.SetItemChecked(i, false);
						}
					}
				}
			}

			m_chkLogins.Checked = m_filter.CheckLogins;
			if( m_filter.CheckLogins == true )
			{
				checkByStrings(m_boxLogins, m_filter.Logins);
			}

			m_chkSpid.Checked = m_filter.CheckSpids;
			if( m_filter.CheckSpids == true )
			{
				// Joined with ';'. For example, [12, 7] becomes "12;7", which formToFilter splits
				// back into the same two values.
				int[] spids = m_filter.Spids;
				string text = string.Empty;

				foreach( int spid in spids )
				{
					if( text != string.Empty )
						text += ';';
					text += spid.ToString();
				}

				m_boxSpid.Text = text;
			}
			m_chkUsers.Checked = m_filter.CheckUsers;
			if( m_filter.CheckUsers == true )
			{
				checkByStrings(m_boxUsers, m_filter.Users);
			}
			m_chkHosts.Checked = m_filter.CheckHosts;
			if( m_filter.CheckHosts == true )
			{
				checkByStrings(m_boxHosts, m_filter.Hosts);
			}
			m_chkApps.Checked = m_filter.CheckApplications;
			if( m_filter.CheckApplications == true )
			{
				checkByStrings(m_boxApps, m_filter.Applications);
			}
		}

		/// <summary>
		/// Same as clearing the record and showing it. The checkboxes change only through
		/// filterToForm, not by direct assignment as in filterClear.
		/// </summary>
		private void filterDefaults()
		{
			m_filter.Clear();

			filterToForm();
		}

		/// <summary>
		/// Brings every group's inputs in line with its checkbox. Turning a group off empties its
		/// date editors or text boxes, but a checked list keeps its items and has them marked
		/// Indeterminate by listEnabled instead.
		/// </summary>
		private void applyChecks()
		{
			// Период
            if (m_chkPeriod.Checked == true)
            {
                m_lblFromDate.Enabled = true;
                m_boxFromDate.Enabled = true;
                m_lblToDate.Enabled = true;
                m_boxToDate.Enabled = true;
            }
            else
            {
                m_lblFromDate.Enabled = false;
                m_boxFromDate.Enabled = false;
                m_lblToDate.Enabled = false;
                m_boxToDate.Enabled = false;

                m_boxFromDate.EditValue = DBNull.Value;
                m_boxToDate.EditValue = DBNull.Value;
            }

            // LSN

            if (m_chkLsns.Checked == true)
            {
                m_lblLsnBeg.Enabled = true;
                m_boxLsnBeg.Enabled = true;
                m_lblLsnEnd.Enabled = true;
                m_boxLsnEnd.Enabled = true;
            }
            else
            {
                m_lblLsnBeg.Enabled = false;
                m_boxLsnBeg.Enabled = false;
                m_lblLsnEnd.Enabled = false;
                m_boxLsnEnd.Enabled = false;

                m_boxLsnBeg.Text = string.Empty;
                m_boxLsnEnd.Text = string.Empty;
            }

            // Transaction
            if (m_chkTrans.Checked == true)
            {
                m_lblTrans.Enabled = true;
                m_boxTrans.Enabled = true;
            }
            else
            {
                m_lblTrans.Enabled = false;
                m_boxTrans.Enabled = false;

                m_boxTrans.Text = string.Empty;
            }
           // Таблицы
            if (m_chkTables.Checked == true)
            {
                listEnabled(m_boxTables, true);
                m_btnTablesSelectAll.Enabled = true;
                m_btnTablesClearAll.Enabled = true;
            }
            else
            {
                listEnabled(m_boxTables, false);
                m_btnTablesSelectAll.Enabled = false;
                m_btnTablesClearAll.Enabled = false;
            }

            // Страницы
            if (m_chkPages.Checked == true)
            {
                m_lblPage.Enabled = true;
                m_boxPage.Enabled = true;
                m_lblSlot.Enabled = true;
                m_boxSlot.Enabled = true;
            }
            else
            {
                m_lblPage.Enabled = false;
                m_boxPage.Enabled = false;
                m_lblSlot.Enabled = false;
                m_boxSlot.Enabled = false;

                m_boxPage.Text = string.Empty;
                m_boxSlot.Text = string.Empty;
            }

            // Операции
            if (m_chkOpers.Checked == true)
            {
                listEnabled(m_boxOpers, true);
                m_chkOpersData.Enabled = true;
                // While operations are on, m_chkOpersData shows whether exactly the four data
                // operations are checked. Inside checkedChanged the m_checkMode guard keeps its
                // handler from reacting.
                m_chkOpersData.Checked = testOpersData();
                m_btnOpersSelectAll.Enabled = true;
                m_btnOpersClearAll.Enabled = true;
            }
            else
            {
                // Unticked first, while still enabled, so that the box is left both cleared and
                // disabled.
                m_chkOpersData.Checked = false;
                m_chkOpersData.Enabled = false;
                listEnabled(m_boxOpers, false);
                m_btnOpersSelectAll.Enabled = false;
                m_btnOpersClearAll.Enabled = false;
            }

            // Имена входа
            if (m_chkLogins.Checked == true)
            {
                listEnabled(m_boxLogins, true);
                m_btnLoginsSelectAll.Enabled = true;
                m_btnLoginsClearAll.Enabled = true;
            }
            else
            {
                listEnabled(m_boxLogins, false);
                m_btnLoginsSelectAll.Enabled = false;
                m_btnLoginsClearAll.Enabled = false;
            }

            // SPID
            if (m_chkSpid.Checked == true)
            {
                m_lblSpid.Enabled = true;
                m_boxSpid.Enabled = true;
            }
            else
            {
                m_lblSpid.Enabled = false;
                m_boxSpid.Enabled = false;

                m_boxSpid.Text = string.Empty;
            }

            // Пользователи
            if (m_chkUsers.Checked == true)
            {
                listEnabled(m_boxUsers, true);
                m_btnUsersSelectAll.Enabled = true;
                m_btnUsersClearAll.Enabled = true;
            }
            else
            {
                listEnabled(m_boxUsers, false);
                m_btnUsersSelectAll.Enabled = false;
                m_btnUsersClearAll.Enabled = false;
            }

            // Хосты
            if (m_chkHosts.Checked == true)
            {
                listEnabled(m_boxHosts, true);
                m_btnHostsSelectAll.Enabled = true;
                m_btnHostsClearAll.Enabled = true;
            }
            else
            {
                listEnabled(m_boxHosts, false);
                m_btnHostsSelectAll.Enabled = false;
                m_btnHostsClearAll.Enabled = false;
            }

            // Приложения
            if (m_chkApps.Checked == true)
            {
                listEnabled(m_boxApps, true);
                m_btnAppsSelectAll.Enabled = true;
                m_btnAppsClearAll.Enabled = true;
            }
            else
            {
                listEnabled(m_boxApps, false);
                m_btnAppsSelectAll.Enabled = false;
                m_btnAppsClearAll.Enabled = false;
            }
        }

        /// <summary>
        /// Returns true only when all four data operations are checked and no other item is.
        /// Example: those four plus any fifth operation sets "other" and gives false, and three of
        /// the four also gives false.
        /// </summary>
        private bool testOpersData()
        {
            if (m_dmlMode == false)
            {
                bool insert = false;
                bool update = false;
                bool delete = false;
                bool truncate = false;
                bool other = false;

                foreach (LogOperation value in m_boxOpers.CheckedItems)
                {
                    switch (value)
                    {
                        case LogOperation.LOP_INSERT_ROWS: insert = true; break;
                        case LogOperation.LOP_MODIFY_ROW: update = true; break;
                        case LogOperation.LOP_MODIFY_COLUMNS: truncate = true; break;
                        case LogOperation.LOP_DELETE_ROWS: delete = true; break;
                        default: other = true; break;
                    }
                }

                if (other == false)
                {
                    if (insert == true && update == true && delete == true && truncate == true)
                        return (true);
                }

                return (false);
            }
            else
            {
                // With m_tvMode on, loadData adds no TableTruncate item, so this branch returns
                // false in that mode.
                bool creation = false;
                bool alter = false;
                bool delete = false;
                bool truncate = false;
                bool other = false;

                foreach (LogCommandName value in m_boxOpers.CheckedItems)
                {
                    switch (value.Value)
                    {
                        case LogCommandType.RowInsert: creation = true; break;
                        case LogCommandType.RowUpdate: alter = true; break;
                        case LogCommandType.RowDelete: delete = true; break;
                        case LogCommandType.TableTruncate: truncate = true; break;
                        default: other = true; break;
                    }
                }

                if (other == false)
                {
                    if (creation == true && alter == true && delete == true && truncate == true)
                        return (true);
                }

                return (false);
            }
		}

		/// <summary>
		/// Works through SetItemChecked item by item. On m_boxOpers each call raises ItemCheck,
		/// which keeps m_chkOpersData in step.
		/// </summary>
		private void listCheckAll(CheckedListBox list, bool value)
		{
			for( int i = 0; i < list.Items.Count; i++ )
			{
				list.SetItemChecked(i, value);
			}
		}	

		/// <summary>
		/// Disabling marks every item Indeterminate, so individual checks are lost. Enabling turns
		/// each Indeterminate item into Checked. Example: 3 of 10 tables checked, group unticked
		/// and then ticked again gives all 10 checked.
		/// </summary>
		private void listEnabled(CheckedListBox list, bool value)
		{
			list.Enabled = value; 
			
			for( int i = 0; i < list.Items.Count; i++ )
			{
				list.GetItemCheckState(i);
				if( value == false )
				{
					list.SetItemCheckState(i, CheckState.Indeterminate);
				}
				else
				{
					if( list.GetItemCheckState(i) == CheckState.Indeterminate )
					{
						list.SetItemCheckState(i, CheckState.Checked);
					}
				}
			}

			if( list.Enabled == false )
			{
				// Removes the selection highlight from a disabled list.
				list.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Clears only the list items. m_filter and the group checkboxes are left untouched.
		/// </summary>
		private void clearData()
		{
			m_boxTables.Items.Clear();
			m_boxOpers.Items.Clear();
			m_boxLogins.Items.Clear();
			m_boxUsers.Items.Clear();
			m_boxHosts.Items.Clear();
			m_boxApps.Items.Clear();
		}

		private void loadData()
		{
			clearData();

			// One hashtable serves as the de-duplication set for each list in turn, and it is
			// cleared before every reuse.
			Hashtable hash = new Hashtable();

			// Имена объектов
			ObjectInfo[] objects = m_reader.GetAllObjects();

			for( int i = 0; i < objects.Length; i++ )
			{
				// DML mode lists objects of every type; otherwise only user and system tables are
				// listed. Names are de-duplicated by exact FullName, case-sensitive.
				if( m_dmlMode == true || 
					objects[i].Type == ObjectType.UserTable ||
					objects[i].Type == ObjectType.SystemTable )
				{
					if( hash[objects[i].FullName] == null )
					{
						m_boxTables.Items.Add(objects[i].FullName, true);
						hash[objects[i].FullName] = true;
					}
				}
			}

			hash.Clear();
			// Turning Sorted on after filling the list sorts the items already in it.
			m_boxTables.Sorted = true;

			// Операции
			if( m_dmlMode == false )
			{
				// Every value of the LogOperation enum becomes an item, added already checked.
				LogOperation[] opers = (LogOperation[])Enum.GetValues(typeof(LogOperation));

				for( int i = 0; i < opers.Length; i++ )
				{
					m_boxOpers.Items.Add(opers[i], true);
				}
			}
			else
			{
				if( m_tvMode == true )
				{
					m_boxOpers.Items.Add(new LogCommandName(LogCommandType.RowInsert), true);
					m_boxOpers.Items.Add(new LogCommandName(LogCommandType.RowUpdate), true);
					m_boxOpers.Items.Add(new LogCommandName(LogCommandType.RowDelete), true);
				}
				else
				{
					LogCommandType[] opers = (LogCommandType[])Enum.GetValues(typeof(LogCommandType));

					for( int i = 0; i < opers.Length; i++ )
					{
						// Unknown is left out; every other command type is wrapped in a
						// LogCommandName so the list shows its name.
						if( opers[i] != LogCommandType.Unknown )
							m_boxOpers.Items.Add(new LogCommandName(opers[i]), true);
					}
				}
			}
			listCheckAll(m_boxOpers, true);

			m_boxTables.Sorted = true;

			// SPID
			SPIDRecord[] spids = m_reader.GetAllSPIDs();

			for( int i = 0; i < spids.Length; i++ )
			{
				// Empty names are skipped, and duplicates are matched case-insensitively through
				// ToLower keys. The first spelling seen is kept, so "SRV1" followed by "srv1"
				// gives the single item "SRV1". Applications, logins and users below follow the
				// same rule.
				if( spids[i].Host != string.Empty && 
					hash[spids[i].Host.ToLower()] == null )
				{
					m_boxHosts.Items.Add(spids[i].Host, true);
					hash[spids[i].Host.ToLower()] = true;
				}
			}
			hash.Clear();
			m_boxHosts.Sorted = true;

			for( int i = 0; i < spids.Length; i++ )
			{
				if( spids[i].Application != string.Empty && 
					hash[spids[i].Application.ToLower()] == null )
				{
					m_boxApps.Items.Add(spids[i].Application, true);
					hash[spids[i].Application.ToLower()] = true;
				}
			}
			hash.Clear();
			m_boxApps.Sorted = true;

			for( int i = 0; i < spids.Length; i++ )
			{
				if( spids[i].SQLLogin != string.Empty && 
					hash[spids[i].SQLLogin.ToLower()] == null )
				{
					m_boxLogins.Items.Add(spids[i].SQLLogin, true);
					hash[spids[i].SQLLogin.ToLower()] = true;
				}
			}
			hash.Clear();
			m_boxLogins.Sorted = true;

			// Пользователи
			SysUserRecord[] users = m_reader.GetAllUsers();

			for( int i = 0; i < users.Length; i++ )
			{
				if( users[i].Name != string.Empty && 
					hash[users[i].Name.ToLower()] == null )
				{
					m_boxUsers.Items.Add(users[i].Name, true);
					hash[users[i].Name.ToLower()] = true;
				}
			}
			hash.Clear();
			m_boxUsers.Sorted = true;

			// Newly added items are all checked. This call marks the lists of unticked groups
			// Indeterminate and disables them.
			applyChecks();
		}

		private void updateData()
		{
		}

		/// <summary>
		/// Uses each item's ToString, trimmed, and drops blank results. CheckedListBox.CheckedItems
		/// also includes Indeterminate items.
		/// </summary>
		private string[] checksToStrings(CheckedListBox list)
		{
			ArrayList values = new ArrayList();
			string value;

			foreach( object item in list.CheckedItems )
			{
				value = item.ToString().Trim();
				if( value != string.Empty )
				{
					values.Add(value);
				}
			}

			return (string[])values.ToArray(typeof(string));
		}

		/// <summary>
		/// values must not be null, because Array.IndexOf rejects a null array. Every item is
		/// explicitly set checked or unchecked.
		/// </summary>
		private void checkByStrings(CheckedListBox list, string[] values)
		{
			for( int i = 0; i < list.Items.Count; i++ )
			{
				string value = list.Items[i].ToString();
				if( Array.IndexOf(values, value) >= 0 )
				{
					list.SetItemChecked(i, true);
				}
				else
				{
					list.SetItemChecked(i, false);
				}
			}
		}

		/// <summary>
		/// Normalises text of the form a:b:c into fixed widths of 8, 8 and 4 characters. Short
		/// parts are left-padded with '0', long parts keep only their leading characters, and
		/// missing parts become all zeros. Example: "1A:2F:3" becomes "0000001A:0000002F:0003", and
		/// "5" becomes "00000005:00000000:0000".
		/// </summary>
		private LogLSN createLsn(string value)
		{
			string[] items = value.Split(new char[]{':'});
			string item0 = string.Empty;
			string item1 = string.Empty;
			string item2 = string.Empty;

			if( items.Length > 0 )
				item0 = items[0].Trim();
			if( items.Length > 1 )
				item1 = items[1].Trim();
			if( items.Length > 2 )
				item2 = items[2].Trim();
			
			if( item0.Length < 8 )
			{
				item0 = new string('0', 8 - item0.Length) + item0;
			}
			else if( item0.Length > 8 )
			{
				item0 = item0.Substring(0, 8);
			}
			if( item1.Length < 8 )
			{
				item1 = new string('0', 8 - item1.Length) + item1;
			}
			else if( item1.Length > 8 )
			{
				item1 = item1.Substring(0, 8);
			}
			if( item2.Length < 4 )
			{
				item2 = new string('0', 4 - item2.Length) + item2;
			}
			else if( item2.Length > 4 )
			{
				item2 = item2.Substring(0, 4);
			}

			try
			{
				// Any exception thrown by the LogLSN constructor is turned into a null result.
				return new LogLSN(item0 + ":" + item1 + ":" + item2);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Raises FilterChanged with this control as sender. Subclasses can override it to react
		/// before or instead of the listeners.
		/// </summary>
		protected virtual void OnFilterChanged(EventArgs e)
		{
			if( FilterChanged != null )
				FilterChanged(this, e);
		}

		private void m_tabGeneral_Resize(object sender, System.EventArgs e)
		{
			// The left panel takes half of what is left after a 10-pixel gap. Example: a tab 410
			// wide gives a panel 200 wide. The other tabs' resize handlers use the same rule.
			m_pnlGeneral1.Width = (m_tabGeneral.Width - 10) / 2;
		}

		private void m_tabTable_Resize(object sender, System.EventArgs e)
		{
			m_pnlTables1.Width = (m_tabTable.Width - 10) / 2;
		}

		private void m_tabOpers_Resize(object sender, System.EventArgs e)
		{
			m_pnlOpers1.Width = (m_tabOpers.Width - 10) / 2;
		}

		private void m_tabLogins_Resize(object sender, System.EventArgs e)
		{
			m_pnlLogins1.Width = (m_tabLogins.Width - 10) / 2;
		}

		private void m_tabApps_Resize(object sender, System.EventArgs e)
		{
        	m_pnlApps1.Width = (m_tabApps.Width - 10) / 2;
		}

		private void m_tabHost_Resize(object sender, System.EventArgs e)
		{
			m_pnlHosts1.Width = (m_tabHost.Width - 10) / 2;
		}

		private void m_tabUsers_Resize(object sender, System.EventArgs e)
		{
			m_pnlUsers1.Width = (m_tabUsers.Width - 10) / 2;
		}

		private void m_btnClear_Click(object sender, System.EventArgs e)
		{
			FilterClear();
		}

		private void m_btnApply_Click(object sender, System.EventArgs e)
		{
			// The activity is reported through Settings before the form is read into the filter.
			Settings.NotifyActivity("Actions", "Filter");

			FilterApply();
		}

		private void m_btnDefaults_Click(object sender, System.EventArgs e)
		{
			FilterDefaults();
		}

		/// <summary>
		/// Shared by every group checkbox except m_chkOpersData. The guard stops a nested
		/// CheckedChanged raised by applyChecks from running applyChecks again.
		/// </summary>
		private void checkedChanged(object sender, System.EventArgs e)
		{
			if( m_checkMode == true )
				return;

			try
			{
				m_checkMode = true;

				applyChecks();
			}
			finally
			{
				m_checkMode = false;
			}
		}

		/// <summary>
		/// ItemCheck fires before the item's state changes, so CheckedItems still shows the old
		/// checks at this point.
		/// </summary>
		private void m_boxOpers_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if( m_checkMode == true )
				return;

			try
			{
				m_checkMode = true;

				// Applies the new state immediately, so testOpersData sees it. The ItemCheck
				// raised by this call returns early because m_checkMode is set.
				m_boxOpers.SetItemCheckState(e.Index, e.NewValue);
				m_chkOpersData.Checked = testOpersData();
			}
			finally
			{
				m_checkMode = false;
			}
		}

		/// <summary>
		/// Acts only when the box becomes ticked: the four data operations get checked and every
		/// other item gets unchecked. Unticking leaves the list as it is.
		/// </summary>
		private void m_chkOpersData_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_checkMode == true )
				return;
			if( m_chkOpersData.Checked == false )
				return;

			try
			{
				m_checkMode = true;

				for( int i = 0; i < m_boxOpers.Items.Count; i++ )
				{
					if( m_dmlMode == true )
					{
						switch( ((LogCommandName)m_boxOpers.Items[i]).Value )
						{
							case LogCommandType.RowInsert: 
							case LogCommandType.RowUpdate: 
							case LogCommandType.RowDelete: 
							case LogCommandType.TableTruncate: 
								// Each SetItemChecked raises ItemCheck, which returns under
								// m_checkMode, so m_chkOpersData stays ticked for the whole loop.
								m_boxOpers.SetItemChecked(i, true); 
								break;

							default: 
								m_boxOpers.SetItemChecked(i, false); 
								break;
						}
					}
					else
					{
						switch( (LogOperation)m_boxOpers.Items[i] )
						{
							case LogOperation.LOP_INSERT_ROWS: 
							case LogOperation.LOP_DELETE_ROWS: 
							case LogOperation.LOP_MODIFY_ROW: 
							case LogOperation.LOP_MODIFY_COLUMNS: 
								m_boxOpers.SetItemChecked(i, true); 
								break;
							default: 
								m_boxOpers.SetItemChecked(i, false); 
								break;
						}
					}
				}
			}
			finally
			{
				m_checkMode = false;
			}
		}

		/// <summary>
		/// Each select-all and clear-all handler below calls listCheckAll on its own list. These
		/// buttons are enabled only while their group checkbox is ticked.
		/// </summary>
		private void m_btnTablesSelectAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxTables, true);
		}

		private void m_btnTablesClearAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxTables, false);
		}

		private void m_btnOpersSelectAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxOpers, true);
		}

		private void m_btnOpersClearAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxOpers, false);
		}

		private void m_btnLoginsSelectAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxLogins, true);
		}

		private void m_btnLoginsClearAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxLogins, false);
		}

		private void m_btnUsersSelectAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxUsers, true);
		}

		private void m_btnUsersClearAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxUsers, false);
		}

		private void m_btnHostsSelectAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxHosts, true);
		}

		private void m_btnHostsClearAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxHosts, false);
		}

		private void m_btnAppsSelectAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxApps, true);
		}

		private void m_btnAppsClearAll_Click(object sender, System.EventArgs e)
		{
			listCheckAll(m_boxApps, false);
		}

		/// <summary>
		/// Wired to m_boxToDate.EditValueChanged but has an empty body, so a date edit takes effect
		/// only when formToFilter next runs.
		/// </summary>
		private void m_boxToDate_EditValueChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
