/*
 * Hosts the program's current mode view in an inner panel, owns the log reader that every
 * registered mode shares, and routes toolbar commands. A toolbar click calls ExecuteAction, which
 * posts a private window message; WndProc later passes it to executeAction, which first offers the
 * action to the shown mode and otherwise runs one of the wizard or dialog routines, then refreshes
 * toolbar state. ResetData swaps the reader: it pushes the new reader to every mode, uninitializes
 * the old one, rebuilds the shown mode and starts a background trace thread for an active log. The
 * shown mode can differ from the requested one, because a mode that needs a connection is replaced
 * by an inactive substitute while no log is open. Search, print and export are delegated to the
 * shown mode, and FindTextDescriptor runs each search on a pool thread behind a modal progress
 * bar.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Text;

using ActiproSoftware.SyntaxEditor;

using DevExpress.XtraBars;
using DevExpress.XtraReports.UI;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Registrator;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard;
using Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard;
using Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard;
using Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard;
using Quest.LogReader.SqlServer.UI.Reports;
using static Quest.LogReader.SqlServer.UI.Reports.Reporting;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Components;

using Quest.Windows.Utils.Logger;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Implements IModeHandler itself, so a host can treat the whole container as one mode. The
	/// descriptive mode properties forward to RealMode, while the view and data operations forward
	/// to ShowMode.
	/// </summary>
	public class MainContainerControl : System.Windows.Forms.UserControl, IModeHandler
	{
		/// <summary>
		/// Order matters here: InitializeComponent must create m_pageHeader before its
		/// MainContainer is set, and options are loaded before anything reads Settings. If the
		/// default inactive mode fails to build, the error is logged and the field stays null. In
		/// that case getShowMode can return null for a mode that needs a connection and has no
		/// inactive pair.
		/// </summary>
		public MainContainerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// F1 and the help button both end in MainContainerControl_HelpRequested, which opens
			// the help page of the requested mode.
			this.HelpRequested += new HelpEventHandler(this.MainContainerControl_HelpRequested);

			// Loaded before any mode or toolbar state is built, because later code reads values
			// such as RefreshInterval and ExportFormat from Settings.
			Settings.LoadOptions();
            
			try
			{
				// Wrapped in its own try so that a failing substitute view does not stop the
				// container itself from being created.
				m_inactiveDefaultMode = new Quest.LogReader.SqlServer.UI.Modes.ModeInactiveDefaultControl();
			}
			catch (Exception ex)
			{
				Settings.WriteLog(ex, false);
			}

			// The designer sets this back-reference to null, so it is restored here after
			// InitializeComponent has run.
			m_pageHeader.MainContainer = this;
		}

        /// <summary>
        /// Uses the help page of RealMode, or an empty string when no mode is set, and hands it to
        /// Settings.ShowHelp.
        /// </summary>
        private void MainContainerControl_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            string url = this.ModeHelpPage;
            Settings.ShowHelp(url);
        }

        /// <summary>
        /// Mono raises HelpRequested on the focused control only, not on its parents: F1 is
        /// taken here on its way up and raises this control's HelpRequested.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            // Only F1 is intercepted; every other key takes the normal command-key path.
            if (keyData != Keys.F1)
                return base.ProcessCmdKey(ref msg, keyData);
            // Returning true marks F1 as handled, so the key goes no further after help has been
            // raised here.
            OnHelpRequested(new HelpEventArgs(MousePosition));
            return true;
        }

        #region Dispose Code

        /// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Teardown order matters: first unhook from the shown mode so its ActionsChanged no
			// longer calls back, then clear the tracer, then let the modes drop the reader, and
			// only then uninitialize the reader itself.
			if( disposing )
			{
				if (m_showModeControl != null)
				{
					// Without this, a late ActionsChanged from the mode would run
					// invalidateToolbar on a container that is being disposed.
					m_showModeControl.ActionsChanged -= modeActionsChanged;
				}

			    try
				{
					// The tracer loop runs until m_logReader becomes null, so the thread is
					// stopped here before the reader is uninitialized below.
					if (m_tracer != null)
						m_tracer.Abort();
					m_tracer = null;
				}
				catch (Exception ex)
				{
					Settings.WriteLog(ex, false);
				}
				// Modes receive ResetDataReason.Dispose while the reader is still alive, so they
				// can release whatever they hold on it first.
				foreach (IModeHandler mode in m_modes)
				{
					mode.ResetData(null, ResetDataReason.Dispose);
				}

				try
				{
					// A failure here is logged and swallowed so that the control disposal further
					// down still runs.
					if (m_logReader != null)
						m_logReader.UnInitialize();
					m_logReader = null;
				}
				catch (Exception ex)
				{
					Settings.WriteLog(ex, false);
				}

				// Only mode controls that are not direct children of this control are disposed
				// here; direct children go with base.Dispose. Entries in the inactive list can be
				// null, which the check skips.
				foreach (Control mode in m_modes)
				{
					if (mode != null && !Controls.Contains(mode))
						mode.Dispose();
				}
				foreach (Control mode in m_modesInactive)
				{
					if (mode != null && !Controls.Contains(mode))
						mode.Dispose();
				}
				// The shared inactive default is treated the same way, since it is never
				// registered in m_modes.
				if (m_inactiveDefaultMode != null && !Controls.Contains(m_inactiveDefaultMode as Control))
					(m_inactiveDefaultMode as Control).Dispose();
				// Emptying the list keeps later forwarding calls such as AppendData from reaching
				// disposed modes.
				m_modes.Clear();

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainContainerControl));
            this.m_toolsImages = new System.Windows.Forms.ImageList(this.components);
            this.m_pnlContainerMain = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_pnlContainer = new System.Windows.Forms.Panel();
            this.m_pageHeader = new Quest.LogReader.SqlServer.UI.Controls.PageHeaderControl();
            this.m_dlgExportTo = new System.Windows.Forms.SaveFileDialog();
            this.m_pnlContainerMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolsImages
            // 
            this.m_toolsImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_toolsImages.ImageStream")));
            this.m_toolsImages.TransparentColor = System.Drawing.Color.Teal;
            this.m_toolsImages.Images.SetKeyName(0, "readlogfile.bmp");
            this.m_toolsImages.Images.SetKeyName(1, "");
            this.m_toolsImages.Images.SetKeyName(2, "");
            this.m_toolsImages.Images.SetKeyName(3, "");
            this.m_toolsImages.Images.SetKeyName(4, "");
            this.m_toolsImages.Images.SetKeyName(5, "");
            this.m_toolsImages.Images.SetKeyName(6, "");
            this.m_toolsImages.Images.SetKeyName(7, "undoredo_wiz2.ico");
            this.m_toolsImages.Images.SetKeyName(8, "");
            this.m_toolsImages.Images.SetKeyName(9, "");
            this.m_toolsImages.Images.SetKeyName(10, "");
            this.m_toolsImages.Images.SetKeyName(11, "");
            this.m_toolsImages.Images.SetKeyName(12, "");
            this.m_toolsImages.Images.SetKeyName(13, "trace_start.bmp");
            this.m_toolsImages.Images.SetKeyName(14, "trace_stop.bmp");
            this.m_toolsImages.Images.SetKeyName(15, "database_yellow.bmp");
            this.m_toolsImages.Images.SetKeyName(16, "TableHist.ico");
            this.m_toolsImages.Images.SetKeyName(17, "print.ico");
            // 
            // m_pnlContainerMain
            // 
            this.m_pnlContainerMain.BackColor = System.Drawing.SystemColors.Control;
            this.m_pnlContainerMain.Controls.Add(this.m_pnlContainer);
            this.m_pnlContainerMain.Controls.Add(this.m_pageHeader);
            resources.ApplyResources(this.m_pnlContainerMain, "m_pnlContainerMain");
            this.m_pnlContainerMain.Name = "m_pnlContainerMain";
            this.m_pnlContainerMain.ShowBorder = true;
            this.m_pnlContainerMain.ShowEdge = false;
            // 
            // m_pnlContainer
            // 
            resources.ApplyResources(this.m_pnlContainer, "m_pnlContainer");
            this.m_pnlContainer.Name = "m_pnlContainer";
            // 
            // m_pageHeader
            // 
            this.m_pageHeader.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.m_pageHeader, "m_pageHeader");
            this.m_pageHeader.MainContainer = null;
            this.m_pageHeader.Name = "m_pageHeader";
            // 
            // m_dlgExportTo
            // 
            resources.ApplyResources(this.m_dlgExportTo, "m_dlgExportTo");
            // 
            // MainContainerControl
            // 
            this.Controls.Add(this.m_pnlContainerMain);
            resources.ApplyResources(this, "$this");
            this.Name = "MainContainerControl";
            this.m_pnlContainerMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #region Fields

        /// <summary>
        /// The header strip above the mode panel; ShowHeader toggles it together with the outer
        /// border.
        /// </summary>
        private Quest.LogReader.SqlServer.UI.Controls.PageHeaderControl m_pageHeader;
        private Quest.LogReader.SqlServer.UI.Components.ExtensionPanel m_pnlContainerMain;
        /// <summary>
        /// The inner panel whose only child, after changeMode, is the shown mode control docked to
        /// fill.
        /// </summary>
        private System.Windows.Forms.Panel m_pnlContainer;
        /// <summary>
        /// Toolbar and export glyphs are picked from this list by index, for example 13 and 14 for
        /// trace start and stop and 17 for print.
        /// </summary>
        private System.Windows.Forms.ImageList m_toolsImages;
        /// <summary>
        /// Save dialog reused by ExportTo for the CSV, HTML and XML formats.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog m_dlgExportTo;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Target connection for export to a database. It stays null until the first such export,
        /// and it then keeps the connection last confirmed in ExportToDbDialog.
        /// </summary>
        private ConnectParams m_exportToConnParams;
        /// <summary>
        /// Substitute that getShowMode shows for a connection-dependent mode that has no inactive
        /// pair of its own.
        /// </summary>
        private IModeHandler m_inactiveDefaultMode;
        /// <summary>
        /// The mode last requested through RealMode or changeMode, whether or not it can be shown
        /// now.
        /// </summary>
        private IModeHandler m_realModeControl;
        /// <summary>
        /// The mode actually placed in m_pnlContainer. It differs from m_realModeControl whenever
        /// getShowMode picks an inactive substitute.
        /// </summary>
        private IModeHandler m_showModeControl;
        /// <summary>
        /// The shared log reader; null means no log is open. The container calls UnInitialize on it
        /// when it is replaced in ResetData and when the control is disposed.
        /// </summary>
        private LogReaderSQL m_logReader;
        /// <summary>
        /// Record count at the last update. updateLog passes it to AppendData as the index where
        /// the new records begin.
        /// </summary>
        private long m_logCount;
        /// <summary>
        /// Suspension flag: startTrace sets it and stopTrace clears it. It pauses tracing while
        /// SuspendControl is in effect, for example during a wizard.
        /// </summary>
        private bool m_trace;
        /// <summary>
        /// The background trace thread, or null when none is running; traceLog clears it itself
        /// when its loop ends.
        /// </summary>
        private Thread m_tracer;
        /// <summary>
        /// Cached search state, so that repeating the same text continues after the last hit. Every
        /// method that changes the visible records sets it back to null.
        /// </summary>
        private FindTextDescriptor m_findText;

        /// <summary>
        /// Parallel lists: the entry at index i of m_modesInactive is the inactive substitute of
        /// the entry at index i of m_modes, or null when it has none. addMode always appends to
        /// both lists.
        /// </summary>
        private ArrayList m_modes = new ArrayList();
        private ArrayList m_modesInactive = new ArrayList();
        /// <summary>
        /// User toggle driven by the TraceStart and TraceStop actions. It starts out true, so a
        /// newly opened active log is traced at once.
        /// </summary>
        private bool m_traceActive = true;
        /// <summary>
        /// Host-controlled flag set through SetPrintEnabling. invalidateToolbar ANDs it with
        /// ValidateAction(Print).
        /// </summary>
        private bool m_printEnable = true;

        /// <summary>
        /// The toolbar items stay null until InitializeToolbar creates them, which is why
        /// invalidateToolbar checks each one. The restore-table button is created only when
        /// Settings.AllowRecoverTable is set.
        /// </summary>
        private BarButtonItem m_btnNewProject;
        private BarButtonItem m_btnTraceStart;
        private BarButtonItem m_btnTraceStop;
        private BarButtonItem m_btnExport;
        private BarButtonItem m_btnRestoreTable;
        private BarButtonItem m_btnTableHist;
        private BarButtonItem m_btnRefresh;
        private BarCheckItem m_btnFilter;
        private BarCheckItem m_btnGrouping;
        private BarEditItem m_boxFindText;
        private RepositoryItemTextEdit repositoryItemTextEdit2;
        private BarButtonItem m_btnFindTextStart;
        private BarButtonItem m_btnInstallAgent;
        private BarButtonItem m_btnOptions;
        private BarButtonItem m_btnExportTo;
        private PopupMenu m_popupExportTo;
        private BarButtonItem m_btnPrint;

        #endregion

        #region Events

        /// <summary>
        /// Backing delegates for the public events further down; the matching On* methods raise
        /// them.
        /// </summary>
        private event EventHandler e_modeChanged;
        private event EventHandler e_projectChanged;
        private event EventHandler e_actionsChanged;
        private event ShowGeneratedSqlEventHandler e_showGeneratedSql;

        #endregion

        #region Publics

        public const uint WM_USER = 0x400;
        public const uint WM_APP = 0x8000;
        /// <summary>
        /// WM_APP, 0x8000, is the start of the Windows range reserved for application-private
        /// messages. UM_ACTION is 0x8000 + 4096 = 0x9000, and it carries an ActionCode in wParam
        /// from ExecuteAction to WndProc.
        /// </summary>
        public const uint UM_ACTION = WM_APP + 4096;

        /// <summary>
        /// Shell call used by createExportToItem to get the small icon and the type name registered
        /// for a file extension.
        /// </summary>
        [DllImport("Shell32.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
        /// <summary>
        /// Releases the icon handle that SHGetFileInfo returns, once the icon has been turned into
        /// a bitmap.
        /// </summary>
        [DllImport("User32.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern int DestroyIcon(IntPtr hIcon);
        /// <summary>
        /// Mirrors the shell's SHFILEINFO layout. The two fixed-length strings are the display
        /// name, MAX_PATH or 260 characters, and the type name, 80 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// PostMessage queues a message and returns at once, while SendMessage waits until the
        /// window procedure has handled it.
        /// </summary>
        [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi)]
        public static extern uint SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        /// <summary>
        /// Header visibility and the outer panel border are switched together; the DefaultValue
        /// attribute tells the designer not to serialize true.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowHeader
        {
            get { return m_pageHeader.Visible; }
            set
            {
                m_pageHeader.Visible = value;
                m_pnlContainerMain.ShowBorder = value;
            }
        }

        /// <summary>
        /// Null while no log is open; otherwise these are the open reader's own connection
        /// parameters.
        /// </summary>
        [Browsable(false)]
        public ConnectParams ConnectParams
        {
            get
            {
                if (m_logReader == null)
                    return null;
                return m_logReader.ConnectParams;
            }
        }

        [Browsable(false)]
        public LogReaderSQL LogReader
        {
            get
            {
                return m_logReader;
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when no log is open, so callers can show it
        /// directly.
        /// </summary>
        [Browsable(false)]
        public string Server
        {
            get
            {
                if (m_logReader == null)
                    return string.Empty;
                return m_logReader.Server;
            }
        }

        /// <summary>
        /// Like Server, this is empty rather than null without an open reader.
        /// </summary>
        [Browsable(false)]
        public string Database
        {
            get
            {
                if (m_logReader == null)
                    return string.Empty;
                return m_logReader.Database;
            }
        }

        /// <summary>
        /// Setting it goes through changeMode, so the panel content, the toolbar and the
        /// ModeChanged event all follow. The getter returns the requested mode even while a
        /// substitute is shown.
        /// </summary>
        [Browsable(false)]
        public virtual IModeHandler RealMode
        {
            get
            {
                return m_realModeControl;
            }

            set
            {
                changeMode(value);
            }
        }

        /// <summary>
        /// The mode currently displayed, which may be an inactive substitute. Most data and view
        /// calls in this class are forwarded to it.
        /// </summary>
        [Browsable(false)]
        public IModeHandler ShowMode
        {
            get { return m_showModeControl; }
        }

        /// <summary>
        /// Always null at this level, and the setter ignores its value; both are virtual so a
        /// subclass can supply node tracking.
        /// </summary>
        public virtual System.Windows.Forms.TreeNode CurrentNode
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// At this level a node counts as active whenever a log reader is open, which getShowMode
        /// relies on.
        /// </summary>
        public virtual bool IsActiveNode
        {
            get { return (m_logReader != null); }
        }

        /// <summary>
        /// Returns a new array copied from m_modes, so changing the returned array does not change
        /// the registered modes.
        /// </summary>
        public IModeHandler[] Modes
        {
            get { return (m_modes.ToArray(typeof(IModeHandler)) as IModeHandler[]); }
        }

        /// <summary>
        /// Same path as F1: the help page of the requested mode.
        /// </summary>
        public void ShowHelp()
        {
            string url = this.ModeHelpPage;
            Settings.ShowHelp(url);
        }

        /// <summary>
        /// Acts only when the shown mode is a ModesContainerControl. If a substitute is shown
        /// instead, the name is ignored.
        /// </summary>
        public virtual void SetMode(string modeName)
        {
            if (ShowMode is ModesContainerControl)
                (ShowMode as ModesContainerControl).SetMode(modeName);
        }

		/// <summary>
		/// Posts the action instead of running it, so the calling click handler returns before any
		/// wizard opens; WndProc later runs executeAction from the message loop. It always returns
		/// true, whether or not the action is valid or gets handled. Reading Handle creates the
		/// window handle if it does not exist yet.
		/// </summary>
		public bool ExecuteAction(ActionCode action)
		{
            Base.BaseForm.PostMessage(this.Handle, UM_ACTION, (uint)action, 0);
			return true;
		}

        /// <summary>
        /// Container-level rules are checked first, and codes not listed are asked of the shown
        /// mode. For example, with an active log, a 2-second refresh interval and tracing stopped
        /// by the user, TraceStart is valid and TraceStop is not. An exception is logged and the
        /// result is false.
        /// </summary>
        public virtual bool ValidateAction(ActionCode action)
        {
            try
            {
                switch (action)
                {
                    case ActionCode.ReadLog:
                        return true;
                    case ActionCode.RestoreTable:
                    case ActionCode.RefreshLog:
                    case ActionCode.CloseLog:
                    case ActionCode.CreateTableView:
                        return (m_logReader != null);
                    case ActionCode.TraceStart:
                        // traceEnable needs an active log and an interval of at least one second,
                        // and traceActive also needs the tracing not to be suspended or stopped.
                        return (this.traceEnable && !this.traceActive);
                    case ActionCode.TraceStop:
                        return (this.traceEnable && this.traceActive);
                    case ActionCode.AgentInstall:
                    case ActionCode.AgentUninstall:
                    case ActionCode.AgentReinstall:
                    case ActionCode.ShowAbout:
                        return true;
                    case ActionCode.Print:
                        return true;
                    case ActionCode.ExportTo:
                        return this.CanExport;
                    default:
                        // UndoRedo and the other mode-specific codes land here, so their buttons
                        // depend entirely on the shown mode.
                        if (this.ShowMode != null && this.ShowMode.ValidateAction(action))
                            return true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, true);
            }
            return false;
        }

        /// <summary>
        /// The shown mode gets the first chance at every action, and the switch below runs only
        /// when the mode declines it. It returns false only for a code that neither the mode nor
        /// the switch handles, and then the toolbar is not refreshed. After an exception, which is
        /// logged, it still returns true.
        /// </summary>
        protected virtual bool executeAction(ActionCode action)
        {
            try
            {
                if (ShowMode == null || !ShowMode.ExecuteAction(action))
                {
                    switch (action)
                    {
                        case ActionCode.ReadLog:
                            executeReadLog();
                            break;
                        case ActionCode.RefreshLog:
                            executeRefreshLog();
                            break;
                        case ActionCode.CloseLog:
                            executeCloseLog();
                            break;
                        case ActionCode.AgentInstall:
                            executeInstallAgent();
                            break;
                        case ActionCode.AgentUninstall:
                            executeUninstallAgent();
                            break;
                        case ActionCode.AgentReinstall:
                            executeReinstallAgent();
                            break;
                        case ActionCode.ShowAbout:
                            executeShowAbout();
                            break;
                        case ActionCode.RestoreTable:
                            executeRestoreTable();
                            break;
                        case ActionCode.CreateTableView:
                            executeCreateTableView();
                            break;
                        case ActionCode.TraceStart:
                            executeTraceStart();
                            break;
                        case ActionCode.TraceStop:
                            executeTraceStop();
                            break;
                        case ActionCode.Print:
                            executePrint();
                            break;
                        case ActionCode.ExportTo:
                            executeExportTo();
                            break;
                        default:
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, true);
            }
            
            // Every handled action can change what is possible, so button states are recomputed
            // and ActionsChanged is raised for the host.
            invalidateToolbar();
            this.OnActionsChanged(EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// The text is trimmed, so " abc " and "abc" count as the same search, and the text must
        /// not be null. Repeating the same text reuses the descriptor and continues after the last
        /// hit, while new text starts over from the first visible record. If Find returns false,
        /// the user cancelled and nothing further happens.
        /// </summary>
        public void FindText(string text)
        {
            if (m_logReader == null)
                return;
            if (text.Trim() == String.Empty)
                return;
            if (m_findText == null || m_findText.Text != text.Trim())
                m_findText = new FindTextDescriptor(this.GetVisibleRecords(), text.Trim());
            if (m_findText.Find())
            {
                // A null result after an uncancelled scan means the end of the records was reached
                // without a match. The descriptor has then wrapped its index back to 0, so the
                // next search starts from the top.
                if (m_findText.FindResult == null)
                    MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_FindNoMoreFound"));
                else
                    this.SetActiveRecord(m_findText.FindResult);
            }
        }

        /// <summary>
        /// Runs the load wizard synchronously, unlike ExecuteAction, which posts the work for
        /// later.
        /// </summary>
        public void ReadLog()
        {
            this.executeReadLog();
        }

        /// <summary>
        /// Same as ReadLog, but the wizard opens in the given load mode.
        /// </summary>
        public void ReadLog(LogLoadMode loadMode)
        {
            this.executeReadLog(loadMode);
        }

        /// <summary>
        /// Returns false when no log is open or when the refresh wizard is cancelled.
        /// </summary>
        public bool RefreshLog()
        {
            return this.executeRefreshLog();
        }

        #endregion

        #region Toolbar

        /// <summary>
        /// Rebuilds the host's toolbar from scratch, and it can be called again: earlier items are
        /// removed from the bar manager before fresh items replace the fields. Manager and bar
        /// updates are batched between BeginUpdate and EndUpdate, and the final invalidateToolbar
        /// sets each button's enabled state.
        /// </summary>
        public void InitializeToolbar(Bar toolbar)
        {
            toolbar.Manager.BeginUpdate();
            toolbar.BeginUpdate();

            // Walks backwards so that index i stays valid if removing an item also drops its link;
            // ClearLinks then removes any links that are left.
            for (int i = toolbar.ItemLinks.Count - 1; i >= 0; i--)
                toolbar.Manager.Items.Remove(toolbar.ItemLinks[i].Item);
            toolbar.ClearLinks();

            this.m_btnNewProject = new BarButtonItem();
            this.m_btnTraceStart = new BarButtonItem();
            this.m_btnTraceStop = new BarButtonItem();
            this.m_btnExport = new BarButtonItem();
            if (Settings.AllowRecoverTable)
            {
                this.m_btnRestoreTable = new BarButtonItem();
            }
            this.m_btnTableHist = new BarButtonItem();
            this.m_btnRefresh = new BarButtonItem();
            this.m_btnFilter = new BarCheckItem();
            this.m_btnGrouping = new BarCheckItem();
            this.m_boxFindText = new BarEditItem();
            // Fixed width in pixels, so the find box stays usable even though its caption is shown
            // only in menus.
            m_boxFindText.Width = 150;
            this.repositoryItemTextEdit2 = new RepositoryItemTextEdit();
            this.m_btnFindTextStart = new BarButtonItem();
            this.m_btnInstallAgent = new BarButtonItem();
            this.m_btnOptions = new BarButtonItem();
            this.m_btnExportTo = new BarButtonItem();
            this.m_popupExportTo = new PopupMenu();
            this.m_btnPrint = new BarButtonItem();

            // Every item is registered with the manager, but Refresh and Options get no link on
            // this bar below. The host reaches them through GetToolbarRefresh and
            // GetToolbarOptions.
            toolbar.Manager.Items.AddRange(new BarItem[] { 
				this.m_btnNewProject, 
				this.m_btnTraceStart, 
				this.m_btnTraceStop, 
				this.m_btnFilter, 
                this.m_btnInstallAgent, 
                this.m_btnExport, 
                this.m_btnOptions, 
				this.m_boxFindText, this.m_btnFindTextStart, this.m_btnRefresh,
				this.m_btnGrouping, this.m_btnTableHist,
                this.m_btnPrint, this.m_btnExportTo});
            if (Settings.AllowRecoverTable)
            {
                toolbar.Manager.Items.Add(this.m_btnRestoreTable);
            }
            toolbar.Manager.RepositoryItems.AddRange(new RepositoryItem[] {
																				   this.repositoryItemTextEdit2});

            // The glyph indexes follow the image order set up in InitializeComponent; index 0 is
            // the read-log image.
            this.m_btnNewProject.Glyph = this.m_toolsImages.Images[0];
            this.m_btnNewProject.Caption = Settings.GetString("Button_ReadLog");
            this.m_btnNewProject.Hint = Settings.GetString("Button_ReadLogHint");
            this.m_btnNewProject.ItemClick += m_btnNewProject_ItemClick;

            this.m_btnTraceStart.Glyph = this.m_toolsImages.Images[13];
            this.m_btnTraceStart.Caption = Settings.GetString("Button_StartChecking");
            this.m_btnTraceStart.Hint = Settings.GetString("Button_StartCheckingHint");
            this.m_btnTraceStart.ItemClick += m_btnTraceStart_ItemClick;

            this.m_btnTraceStop.Glyph = this.m_toolsImages.Images[14];
            this.m_btnTraceStop.Caption = Settings.GetString("Button_StopChecking");
            this.m_btnTraceStop.Hint = Settings.GetString("Button_StopCheckingHint");
            this.m_btnTraceStop.ItemClick += m_btnTraceStop_ItemClick;

            this.m_btnExport.Glyph = this.m_toolsImages.Images[7];
            this.m_btnExport.Caption = Settings.GetString("Button_UndoRedo");
            this.m_btnExport.Hint = Settings.GetString("Button_UndoRedoHint");
            this.m_btnExport.ItemClick += m_btnExport_ItemClick;
            if (Settings.AllowRecoverTable)
            {
                this.m_btnRestoreTable.Glyph = this.m_toolsImages.Images[12];
                this.m_btnRestoreTable.Caption = Settings.GetString("Button_RecoverTable");
                this.m_btnRestoreTable.Hint = Settings.GetString("Button_RecoverTableHint");
                this.m_btnRestoreTable.ItemClick += m_btnRestoreTable_ItemClick;
            }
            this.m_btnTableHist.Glyph = this.m_toolsImages.Images[16];
            this.m_btnTableHist.Caption = Settings.GetString("Button_TableHist");
            this.m_btnTableHist.Hint = Settings.GetString("Button_TableHistHint");
            this.m_btnTableHist.ItemClick += m_btnTableHist_ItemClick;

            this.m_btnRefresh.Glyph = this.m_toolsImages.Images[10];
            this.m_btnRefresh.Caption = Settings.GetString("Button_Refresh");
            this.m_btnRefresh.Hint = Settings.GetString("Button_RefreshHint");
            this.m_btnRefresh.ItemClick += m_btnRefresh_ItemClick;

            this.m_btnFilter.Glyph = this.m_toolsImages.Images[6];
            this.m_btnFilter.Caption = Settings.GetString("Button_Filter");
            this.m_btnFilter.Hint = Settings.GetString("Button_FilterHint");
            this.m_btnFilter.ItemClick += m_btnFilter_ItemClick;

            this.m_btnGrouping.Glyph = this.m_toolsImages.Images[11];
            this.m_btnGrouping.Caption = Settings.GetString("Button_Grouping");
            this.m_btnGrouping.Hint = Settings.GetString("Button_GroupingHint");
            this.m_btnGrouping.ItemClick += m_btnGrouping_ItemClick;

            // The find box edits through the shared text repository item, and every change to its
            // value re-runs invalidateToolbar.
            this.m_boxFindText.Edit = this.repositoryItemTextEdit2;
            this.m_boxFindText.Glyph = this.m_toolsImages.Images[1];
            this.m_boxFindText.Caption = Settings.GetString("Button_Find");
            this.m_boxFindText.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            this.m_boxFindText.EditValueChanged += m_boxFindText_EditValueChanged;

            this.m_btnFindTextStart.Caption = Settings.GetString("Button_FindGo");
            this.m_btnFindTextStart.ItemClick += m_btnFindTextStart_ItemClick;

            this.m_btnOptions.Glyph = this.m_toolsImages.Images[8];
            this.m_btnOptions.Caption = Settings.GetString("Button_Options");
            this.m_btnOptions.Hint = Settings.GetString("Button_OptionsHint");
            this.m_btnOptions.ItemClick += m_btnOptions_ItemClick;

            this.m_btnPrint.Glyph = this.m_toolsImages.Images[17];
            this.m_btnPrint.Caption = Settings.GetString("Button_Print");
            this.m_btnPrint.Hint = Settings.GetString("Button_PrintHint");
            this.m_btnPrint.ItemClick += m_btnPrint_ItemClick;

            // In drop-down style, clicking the button runs ExportTo in the last-used format, and
            // the arrow opens the popup for picking another format.
            this.m_btnExportTo.ButtonStyle = BarButtonStyle.DropDown;
            this.m_btnExportTo.DropDownControl = this.m_popupExportTo;
            this.m_btnExportTo.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            this.m_btnExportTo.ItemClick += m_btnExportTo_ItemClick;
            this.m_popupExportTo.Manager = toolbar.Manager;
            
            // A second argument of true starts a new group, which draws a separator before that
            // link.
            toolbar.ItemLinks.Add(m_btnNewProject);
            toolbar.ItemLinks.Add(m_btnTraceStart, true);
            toolbar.ItemLinks.Add(m_btnTraceStop);
            toolbar.ItemLinks.Add(m_btnExport, true);
            if (Settings.AllowRecoverTable)
            {
                toolbar.ItemLinks.Add(m_btnRestoreTable);
            }
            toolbar.ItemLinks.Add(m_btnTableHist);
            toolbar.ItemLinks.Add(m_btnFilter, true);
            toolbar.ItemLinks.Add(m_btnGrouping);
            toolbar.ItemLinks.Add(m_boxFindText, true);
            toolbar.ItemLinks.Add(m_btnFindTextStart);
            toolbar.ItemLinks.Add(m_btnPrint, true);
            toolbar.ItemLinks.Add(m_btnExportTo, false);

            // Fills the popup and takes the button's face from the saved export format;
            // invalidateToolbar then enables it when the shown mode can export.
            InitializeExportToItems(m_btnExportTo, m_popupExportTo);

            toolbar.EndUpdate();
            toolbar.Manager.EndUpdate();
            invalidateToolbar();            
        }

        /// <summary>
        /// These getters return null until InitializeToolbar has run.
        /// </summary>
        public BarButtonItem GetToolbarRefresh()
        {
            return m_btnRefresh;
        }

        public BarButtonItem GetToolbarOptions()
        {
            return m_btnOptions;
        }

        public BarButtonItem GetToolbarPrint()
        {
            return m_btnPrint;
        }

        /// <summary>
        /// Lets the host block printing independently of the shown mode; the button is recomputed
        /// at once.
        /// </summary>
        public void SetPrintEnabling(bool value)
        {
            m_printEnable = value;
            invalidateToolbar();
        }

        /// <summary>
        /// Derives each button's state from ValidateAction or the forwarded mode properties instead
        /// of storing it. It is called after every action, mode change, reset and options change,
        /// and it skips buttons that have not been created.
        /// </summary>
        private void invalidateToolbar()
        {
            if (m_btnTraceStart != null) m_btnTraceStart.Enabled = this.ValidateAction(ActionCode.TraceStart);
            if (m_btnTraceStop != null) m_btnTraceStop.Enabled = this.ValidateAction(ActionCode.TraceStop);
            if (m_btnFilter != null)
            {
                m_btnFilter.Enabled = this.HasFilter;
                m_btnFilter.Checked = this.ShowFilter;
            }
            if (m_btnGrouping != null)
            {
                m_btnGrouping.Enabled = this.HasGrouping;
                m_btnGrouping.Checked = this.ShowGrouping;
            }
            if (m_btnRefresh != null) m_btnRefresh.Enabled = this.ValidateAction(ActionCode.RefreshLog);
            if (m_boxFindText != null) m_boxFindText.Enabled = this.CanFindText;
            if (m_btnFindTextStart != null) m_btnFindTextStart.Enabled = this.CanFindText;
            if (m_btnExport != null) m_btnExport.Enabled = this.ValidateAction(ActionCode.UndoRedo);
            if (m_btnRestoreTable != null) m_btnRestoreTable.Enabled = this.ValidateAction(ActionCode.RestoreTable);
            if (m_btnTableHist != null) m_btnTableHist.Enabled = this.ValidateAction(ActionCode.CreateTableView);
            if (m_btnExportTo != null) m_btnExportTo.Enabled = this.ValidateAction(ActionCode.ExportTo);
            if (m_btnPrint != null) m_btnPrint.Enabled = m_printEnable && this.ValidateAction(ActionCode.Print);
        }

        private void m_btnNewProject_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.ReadLog);
        }

        private void m_btnTraceStart_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.TraceStart);
        }

        private void m_btnTraceStop_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.TraceStop);
        }

        /// <summary>
        /// The filter is toggled directly, not posted as an action, and only when the shown mode
        /// supports filtering.
        /// </summary>
        private void m_btnFilter_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.HasFilter)
                this.ShowFilter = !this.ShowFilter;
            invalidateToolbar();
        }

        /// <summary>
        /// Grouping is handled the same way as the filter.
        /// </summary>
        private void m_btnGrouping_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.HasGrouping)
                this.ShowGrouping = !this.ShowGrouping;
            invalidateToolbar();
        }

        /// <summary>
        /// This is the undo/redo button, despite its field name, and it posts ActionCode.UndoRedo.
        /// </summary>
        private void m_btnExport_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.UndoRedo);
        }

        private void m_btnRestoreTable_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.RestoreTable);
        }

        private void m_btnTableHist_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.CreateTableView);
        }

        private void m_btnOptions_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (OptionsForm dlg = new OptionsForm())
            {
                dlg.ShowDialog(this);
            }
            // The trace buttons follow the refresh interval, which the dialog may have changed.
            invalidateToolbar();
        }

        /// <summary>
        /// Typing in the find box changes no validation result, but it re-syncs the button states
        /// all the same.
        /// </summary>
        private void m_boxFindText_EditValueChanged(object sender, EventArgs e)
        {
            invalidateToolbar();
        }

        /// <summary>
        /// Blank or empty text is ignored, so no search with empty text is started.
        /// </summary>
        private void m_btnFindTextStart_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (m_boxFindText.EditValue != null && m_boxFindText.EditValue.ToString().Trim() != string.Empty)
                this.FindText(m_boxFindText.EditValue.ToString().Trim());
        }

        private void m_btnRefresh_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.RefreshLog);
        }

        private void m_btnPrint_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.Print);
        }

        private void m_btnExportTo_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.ExecuteAction(ActionCode.ExportTo);
        }

        #endregion

        #region ExportTo

        /// <summary>
        /// Builds the popup in a fixed order, Csv, Html, Xml and Database, and skips any item that
        /// fails to build. The button then takes the face of the item whose Tag matches
        /// Settings.ExportFormat, or of the first item. For example, a saved Xml format gives the
        /// button the XML caption and the hint "Export to" followed by its type name. At least one
        /// item must exist, because ItemLinks[0] is read.
        /// </summary>
        public void InitializeExportToItems(BarButtonItem button, PopupMenu menu)
        {
            BarButtonItem item;
            item = this.createExportToItem(ExportFormat.Csv);
            if (item != null)
            {
                item.Category = button.Category;
                menu.AddItem(item);
            }
            item = this.createExportToItem(ExportFormat.Html);
            if (item != null)
            {
                item.Category = button.Category;
                menu.AddItem(item);
            }
            item = this.createExportToItem(ExportFormat.Xml);
            if (item != null)
            {
                item.Category = button.Category;
                menu.AddItem(item);
            }
            item = this.createExportToItem(ExportFormat.Database);
            if (item != null)
            {
                item.Category = button.Category;
                menu.AddItem(item);
            }
            BarItemLink select = menu.ItemLinks[0];
            foreach (BarItemLink link in menu.ItemLinks)
            {
                if (((ExportFormat)link.Item.Tag) == Settings.ExportFormat)
                {
                    select = link;
                    break;
                }
            }
            button.Glyph = select.Item.Glyph;
            button.Caption = select.Item.Caption;
            button.Hint = "Export to " + select.Item.Description;
            button.Tag = select.Item.Tag;
            // Storing the button here means exportToMenu_ItemClick updates whichever button was
            // passed in.
            m_btnExportTo = button;
        }

        /// <summary>
        /// File formats get their icon and description from the Windows shell for their extension,
        /// while Database uses its own image and resource text. Any exception, including a failed
        /// shell lookup, yields null, and the caller then leaves that format out of the menu.
        /// </summary>
        private BarButtonItem createExportToItem(ExportFormat format)
        {
            try
            {
                string caption = string.Empty;
                string description = string.Empty;
                string ext = string.Empty;
                Image image = null;
                switch (format)
                {
                    case ExportFormat.Csv:
                        caption = Settings.GetString("Info_ExportToCsv");
                        ext = ".csv";
                        break;
                    case ExportFormat.Html:
                        caption = Settings.GetString("Info_ExportToHtm");
                        ext = ".html";
                        break;
                    case ExportFormat.Xml:
                        caption = Settings.GetString("Info_ExportToXml");
                        ext = ".xml";
                        break;
                    case ExportFormat.Database:
                        caption = Settings.GetString("Info_ExportToDB");
                        description = Settings.GetString("Info_ExportToDBDescr");
                        image = this.m_toolsImages.Images[15];
                        break;
                    default:
                        return null;
                }
                // This if guards the whole try block below, so the Database format never calls the
                // shell.
                if (ext != string.Empty)
                try
                {
                    // Shell flags: USEFILEATTRIBUTES lets the extension alone be looked up without
                    // a real file, ICON with SMALLICON asks for the small icon, and TYPENAME asks
                    // for the registered type description.
                    const uint FILE_ATTRIBUTE_NORMAL = 0x80;
                    const uint SHGFI_USEFILEATTRIBUTES = 0x10;
                    const uint SHGFI_ICON = 0x100;
                    const uint SHGFI_SMALLICON = 0x1;
                    const uint SHGFI_TYPENAME = 0x400;
                    SHFILEINFO shfi = new SHFILEINFO();
                    IntPtr hImgSmall = SHGetFileInfo(ext, FILE_ATTRIBUTE_NORMAL,
                    ref shfi, (uint)Marshal.SizeOf(shfi),
                    SHGFI_USEFILEATTRIBUTES | SHGFI_ICON | SHGFI_TYPENAME | SHGFI_SMALLICON);
                    // ToBitmap creates a separate Bitmap, which is why the shell icon handle can
                    // be destroyed right afterwards.
                    Icon icon = Icon.FromHandle(shfi.hIcon);
                    image = icon.ToBitmap();
                    DestroyIcon(shfi.hIcon);
                    // The type name becomes the item's Description, which is later shown in the
                    // button hint.
                    description = shfi.szTypeName;
                }
                catch (DllNotFoundException)
                {
                    // No Windows shell (Mono): the item goes without the file type's icon.
                    description = caption;
                }

                BarButtonItem bbi;
                bbi = new BarButtonItem();
                bbi.Caption = caption;
                bbi.Description = description;
                bbi.Glyph = image;
                bbi.Tag = format;
                bbi.ItemClick += exportToMenu_ItemClick;
                return bbi;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Picking a format makes it the button's face, saves it only when it differs from the
        /// stored format, and then posts ExportTo. The order matters, because executeExportTo reads
        /// Settings.ExportFormat when the posted action runs.
        /// </summary>
        private void exportToMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (m_btnExportTo != null)
                {
                    m_btnExportTo.Glyph = e.Item.Glyph;
                    m_btnExportTo.Caption = e.Item.Caption;
                    m_btnExportTo.Hint = Settings.GetString("Hint_ExportTo", new object[] { e.Item.Description });
                    m_btnExportTo.Tag = e.Item.Tag;
                }

                ExportFormat format = (ExportFormat)e.Item.Tag;
                if (Settings.ExportFormat != format)
                {
                    Settings.ExportFormat = format;
                    Settings.SaveOptions();
                }
                this.ExecuteAction(ActionCode.ExportTo);
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, true);
            }
        }

        #endregion

        #region Trace

        /// <summary>
        /// Sets the suspension flag and starts a thread only when none is running and a log is
        /// open. Because stopTrace only clears the flag, a suspend and resume reuses the running
        /// thread.
        /// </summary>
        private void startTrace()
        {
            this.m_trace = true;
            if (m_tracer == null && m_logReader != null)
            {
                m_tracer = new Thread(new ThreadStart(this.traceLog));
                m_tracer.Start();
            }
        }

        /// <summary>
        /// This does not end the thread; it only makes traceLog skip polling until the flag is set
        /// again.
        /// </summary>
        private void stopTrace()
        {
            this.m_trace = false;
        }

        /// <summary>
        /// Loops until m_logReader becomes null. While active it sleeps for the refresh interval,
        /// checks again, reads new log rows through AppendFromDBCC and compares record counts. If
        /// the count grew, updateLog runs on the UI thread through Invoke. While inactive it checks
        /// once a second. Errors are swallowed so the loop keeps going, and on exit it clears
        /// m_tracer so the next startTrace creates a new thread.
        /// </summary>
        private void traceLog()
        {
            // A background thread does not keep the process alive after the UI closes.
            Thread.CurrentThread.IsBackground = true;
            Thread.CurrentThread.Name = "Tracer";
            while (this.m_logReader != null)
            {
                if (this.traceActive)
                {
                    Thread.Sleep((int)Settings.RefreshInterval.TotalMilliseconds);
                    // Stop may have been pressed during the wait.
                    if (!this.traceActive)
                        continue;
                    long logCount1;
                    long logCount2;
                    try
                    {
                        logCount1 = m_logReader.Records.Count;
                        m_logReader.AppendFromDBCC();
                        logCount2 = m_logReader.Records.Count;
                        if (logCount1 != logCount2)
                        {
                            // Invoke blocks this thread until the UI thread has run updateLog. For
                            // example, with a count going from 120 to 130, AppendData receives 120
                            // and the modes take only the last 10 records.
                            this.Invoke(new ThreadStart(this.updateLog));
                        }
                    }
                    catch { }
                }
                else
                    Thread.Sleep(1000);
            }
            m_tracer = null;
        }

        /// <summary>
        /// A refresh interval below 1000 ms, for example 500 ms, turns tracing off entirely, and
        /// both trace buttons are then disabled.
        /// </summary>
        private bool traceEnable
        {
            get { return ((m_logReader != null && m_logReader.IsActiveLog) && (Settings.RefreshInterval.TotalMilliseconds >= 1000)); }
        }

        /// <summary>
        /// All three must hold: tracing is possible, not suspended by SuspendControl, and not
        /// stopped by the user.
        /// </summary>
        private bool traceActive
        {
            get { return (this.traceEnable && this.m_trace && this.m_traceActive); }
        }

        /// <summary>
        /// Runs on the UI thread. It passes the old count as the start index so the modes append
        /// only the new tail, and then records the new count for the next round.
        /// </summary>
        private void updateLog()
        {
            this.AppendData(m_logCount);
            this.m_logCount = m_logReader.Records.Count;
        }

        #endregion

        #region Publics_Events

        /// <summary>
        /// Explicit accessors over the private delegates; subscribers are called by OnModeChanged
        /// with this control as sender.
        /// </summary>
        public event EventHandler ModeChanged
        {
            add { e_modeChanged += value; }
            remove { e_modeChanged -= value; }
        }

        public event EventHandler ProjectChanged
        {
            add { e_projectChanged += value; }
            remove { e_projectChanged -= value; }
        }
        
        public event EventHandler ActionsChanged
        {
            add { e_actionsChanged += value; }
            remove { e_actionsChanged -= value; }
        }

        public event ShowGeneratedSqlEventHandler ShowGeneratedSql
        {
            add { e_showGeneratedSql += value; }
            remove { e_showGeneratedSql -= value; }
        }

        #endregion

        #region Protecteds

        /// <summary>
        /// Registers a mode that has no inactive substitute, so getShowMode uses the shared default
        /// for it.
        /// </summary>
        protected virtual void addMode(IModeHandler modeActive)
        {
            addMode(modeActive, null);
        }

        /// <summary>
        /// Both lists always grow together, so the indexes of an active mode and its substitute
        /// stay aligned; a null substitute is allowed.
        /// </summary>
        protected virtual void addMode(IModeHandler modeActive, IModeHandler modeInactive)
        {
            m_modes.Add(modeActive);
            m_modesInactive.Add(modeInactive);
        }

        /// <summary>
        /// Unhooks the old shown mode, picks the new one through getShowMode and makes it the
        /// panel's only child. Replaced controls are removed but not disposed, because they stay
        /// registered and Dispose handles them later. The toolbar and ModeChanged follow, and the
        /// new mode's ActionsChanged is hooked last. Passing the same mode again unhooks and
        /// rehooks it, so the handler is never attached twice.
        /// </summary>
        protected virtual void changeMode(IModeHandler realMode)
        {
            if (m_showModeControl != null)
                m_showModeControl.ActionsChanged -= this.modeActionsChanged;
            m_realModeControl = realMode;
            m_showModeControl = this.getShowMode(realMode);
            // The panel is left alone when it already holds exactly the chosen control, which
            // avoids re-adding it and flicker.
            if (!((m_pnlContainer.Controls.Count == 1) && (m_pnlContainer.Controls[0] == m_showModeControl)))
            {
                if (m_showModeControl != null)
                {
                    if (!m_pnlContainer.Controls.Contains(m_showModeControl as Control))
                    {
                        (m_showModeControl as Control).Dock = DockStyle.Fill;
                        m_pnlContainer.Controls.Add(m_showModeControl as Control);
                        (m_showModeControl as Control).BringToFront();
                    }

                    // Walks backwards so that RemoveAt does not shift the children still to be
                    // checked.
                    for (int i = m_pnlContainer.Controls.Count - 1; i >= 0; i--)
                        if (m_pnlContainer.Controls[i] != m_showModeControl)
                            m_pnlContainer.Controls.RemoveAt(i);
                }
                else
                    m_pnlContainer.Controls.Clear();
            }
            invalidateToolbar();
            this.OnModeChanged(EventArgs.Empty);
            if (m_showModeControl != null)
                m_showModeControl.ActionsChanged += this.modeActionsChanged;
        }

        /// <summary>
        /// With no mode it returns null. With an open reader on an active node, or for a mode that
        /// needs no connection, it returns the mode itself. Otherwise it returns the paired
        /// substitute or the default. For example, with m_modes [A, B], inactive [null, Bi] and no
        /// log open, B gives Bi and a connection-dependent A gives the default.
        /// </summary>
        protected virtual IModeHandler getShowMode(IModeHandler realMode)
        {
            if (realMode == null)
                return null;
            if (m_logReader != null && this.IsActiveNode) 
                return realMode;
            if (!realMode.ConnectionNeed)
                return realMode;
            IModeHandler showMode = null;
            if (m_modes.IndexOf(realMode) >= 0)
                showMode = (IModeHandler)m_modesInactive[m_modes.IndexOf(realMode)];
            if (showMode == null)
                showMode = m_inactiveDefaultMode;
            return showMode;
        }

        /// <summary>
        /// Relays a mode's own ActionsChanged, so that the toolbar and the host react to state
        /// changes inside the mode.
        /// </summary>
        protected virtual void modeActionsChanged(object sender, EventArgs e)
        {
            invalidateToolbar();
            this.OnActionsChanged(e);
        }

        protected virtual ConnectParams getConnectParams()
        {
            if (m_logReader != null)
                return m_logReader.ConnectParams;
            return null;
        }

        /// <summary>
        /// SuspendControl clears the search and pauses tracing while the wizard is open. The wizard
        /// is seeded with the current connection, through SetConnection when running as a plugin.
        /// On success, Refresh repaints before the reset; the first ResetData closes and
        /// uninitializes the old reader, the second installs the new one, and the LogDML mode is
        /// shown.
        /// </summary>
        protected virtual void executeReadLog()
        {
            this.SuspendControl();
            using (LoadLogWizard wizard = new LoadLogWizard())
            {
                ConnectParams cp = getConnectParams();
                if (cp == null)
                    cp = new ConnectParams(ConnectParams);
                if (Settings.IsPlugin)
                    wizard.SetConnection(cp);
                else
                    wizard.Properties.Online.ConnectParams = cp;
                wizard.ShowDialog(this);

                if (wizard.WizardResult)
                {
                    this.Refresh();

                    this.ResetData(null, ResetDataReason.Close);
                    this.ResetData(wizard.Properties.LogReader, ResetDataReason.Open);
                    this.SetMode("LogDML");
                }
            }
            this.ResumeControl();
        }

        /// <summary>
        /// Same flow as executeReadLog, but the connection is seeded only for the Online load mode,
        /// and the wizard is switched to the given mode before it opens.
        /// </summary>
        protected virtual void executeReadLog(LogLoadMode loadMode)
        {
            this.SuspendControl();
            using (LoadLogWizard wizard = new LoadLogWizard())
            {
                if (loadMode == LogLoadMode.Online)
                {
                    ConnectParams cp = getConnectParams();
                    if (cp == null)
                        cp = new ConnectParams(ConnectParams);
                    if (Settings.IsPlugin)
                        wizard.SetConnection(cp);
                    else
                        wizard.Properties.Online.ConnectParams = cp;
                }
                wizard.SetLoadMode(loadMode);
                wizard.ShowDialog(this);

                if (wizard.WizardResult)
                {
                    this.Refresh();

                    this.ResetData(null, ResetDataReason.Close);
                    this.ResetData(wizard.Properties.LogReader, ResetDataReason.Open);
                    this.SetMode("LogDML");
                }
            }
            this.ResumeControl();
        }

        /// <summary>
        /// Returns false without an open log. On success the name of the shown mode is captured
        /// before the reset, because ResetData rebuilds the shown mode. After the two resets that
        /// mode is requested again, with LogDML as the fallback when RealMode ends up under a
        /// different name. On success, tracing restarts through ResetData rather than
        /// ResumeControl.
        /// </summary>
        protected virtual bool executeRefreshLog() 
        {
            if (m_logReader == null)
                return false;
            this.SuspendControl();
            using (LoadLogWizard wizard = new LoadLogWizard())
            {
                wizard.SetRefreshMode(m_logReader);
                wizard.ShowDialog(this);

                if (wizard.WizardResult)
                {
                    this.Refresh();

                    string curMode = this.ShowMode.ModeName;
                    this.ResetData(null, ResetDataReason.Refresh);
                    this.ResetData(wizard.Properties.LogReader, ResetDataReason.Refresh);
                    this.SetMode(curMode);
                    if (this.RealMode.ModeName != curMode)
                        this.SetMode("LogDML");
                }
                else
                    this.ResumeControl();
                return wizard.WizardResult;
            }
        }

        /// <summary>
        /// Resetting to a null reader also ends the trace thread on its next loop check.
        /// </summary>
        protected virtual void executeCloseLog()
        {
            if (this.m_logReader != null)
                this.ResetData(null, ResetDataReason.Close);
        }

        /// <summary>
        /// The install dialog receives the current connection, which is null when no log is open.
        /// The finally block resumes the view and tracing even if the dialog throws.
        /// </summary>
        protected virtual void executeInstallAgent()
        {
            this.SuspendControl();
            try
            {
                ConnectParams cp = getConnectParams();
                using (InstallAgentForm dlg = new InstallAgentForm(cp))
                {
                    dlg.ShowDialog(this);
                }
            }
            finally
            {
                this.ResumeControl();
            }
        }

        /// <summary>
        /// Opens InstallAgentForm with the current connection, suspending and resuming around it
        /// like executeInstallAgent.
        /// </summary>
        protected virtual void executeUninstallAgent()
        {
            this.SuspendControl();
            try
            {
                ConnectParams cp = getConnectParams();
                using (InstallAgentForm dlg = new InstallAgentForm(cp))
                {
                    dlg.ShowDialog(this);
                }
            }
            finally
            {
                this.ResumeControl();
            }
        }

        /// <summary>
        /// Same suspend, dialog and resume sequence as the two methods above.
        /// </summary>
        protected virtual void executeReinstallAgent()
        {
            this.SuspendControl();
            try
            {
                ConnectParams cp = getConnectParams();
                using (InstallAgentForm dlg = new InstallAgentForm(cp))
                {
                    dlg.ShowDialog(this);
                }
            }
            finally
            {
                this.ResumeControl();
            }
        }

        /// <summary>
        /// The about box is shown without an owner window, and the finally block resumes the view
        /// and tracing.
        /// </summary>
        protected virtual void executeShowAbout()
        {
            this.SuspendControl();
            try
            {
                AboutDialog dlg = new AboutDialog();
                dlg.ShowDialog();
                dlg.Dispose();
            }
            finally
            {
                this.ResumeControl();
            }
        }

        /// <summary>
        /// Activity is reported before any check. When the log has a truncated part, the user
        /// chooses: Cancel aborts, Yes refreshes first and aborts if no reader remains afterwards,
        /// and No continues with the current reader. The refresh does its own suspend and resume
        /// before this method suspends for the restore wizard.
        /// </summary>
        protected virtual void executeRestoreTable() 
        {
            Settings.NotifyActivity("Actions", "RestoreTable");

            if (m_logReader == null)
                return;
            if (m_logReader.FirstTruncatedLsn != LogLSN.MinValue)
            {
                switch (MessageBox.Show(this, Settings.GetString("Warning_RefreshNeed"), Settings.AppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning))
                {
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Yes:
                        this.executeRefreshLog();
                        if (m_logReader == null)
                            return;
                        break;
                    default:
                        break;
                }
            }
            this.SuspendControl();
            try
            {
                using (RestoreTableWizard wizard = new RestoreTableWizard(m_logReader))
                {
                    wizard.ShowDialog(this);
                }
            }
            finally
            {
                this.ResumeControl();
            }
        }

        /// <summary>
        /// On success, a temporary table-view mode is built from the wizard's view and added only
        /// when RealMode is a ModesContainerControl. It gets an Open reset with the current reader
        /// after it has been added.
        /// </summary>
        protected virtual void executeCreateTableView() 
        {
            Settings.NotifyActivity("Actions", "TableHistory");

            if (m_logReader == null)
                return;
            this.SuspendControl();
            try
            {
                using (TableViewWizard wizard = new TableViewWizard(m_logReader))
                {
                    wizard.ShowDialog(this);
                    if (wizard.WizardResult)
                    {
                        this.Refresh();
                        if (this.RealMode is ModesContainerControl)
                        {
                            ModeLogTVControl tableView = new ModeLogTVControl();
                            tableView.Initialize(wizard.Properties.View);
                            (this.RealMode as ModesContainerControl).AddTempMode(tableView);
                            tableView.ResetData(m_logReader, ResetDataReason.Open);
                        }
                    }
                }
            }
            finally
            {
                this.ResumeControl();
            }
        }

        /// <summary>
        /// Only the user flag changes; traceLog notices it on its next loop, and executeAction
        /// refreshes the trace buttons afterwards.
        /// </summary>
        protected virtual void executeTraceStart()
        {
            this.m_traceActive = true;
        }

        protected virtual void executeTraceStop()
        {
            this.m_traceActive = false;
        }

        protected virtual void executePrint()
        {
            this.Print();
        }

        /// <summary>
        /// Uses the format saved in Settings, which exportToMenu_ItemClick updates before it posts
        /// the action.
        /// </summary>
        protected virtual void executeExportTo()
        {
            this.ExportTo(Settings.ExportFormat);
        }
        
        /// <summary>
        /// Each On* method raises its event with this control as sender and does nothing when there
        /// are no subscribers.
        /// </summary>
        protected internal virtual void OnModeChanged(EventArgs e)
        {
            if (e_modeChanged != null)
                e_modeChanged(this, e);
        }

        protected internal virtual void OnProjectChanged(EventArgs e)
        {
            if (e_projectChanged != null)
                e_projectChanged(this, e);
        }

        protected internal virtual void OnActionsChanged(EventArgs e)
        {
            if (e_actionsChanged != null)
                e_actionsChanged(this, e);
        }

        protected internal virtual void OnShowGeneratedSql(ShowGeneratedSqlEventArgs e)
        {
            if (e_showGeneratedSql != null)
                e_showGeneratedSql(this, e);
        }

        #endregion

        #region Containers

        /// <summary>
        /// Replaces the base scaling, so only the inner mode panel is scaled by these factors.
        /// </summary>
        protected override void ScaleCore(float dx, float dy)
        {
            DoLayout(dx, dy);
        }

        private void DoLayout(float dx, float dy)
        {
            m_pnlContainer.Scale(new SizeF(dx, dy));
        }

        #endregion

        #region Processing Message

        /// <summary>
        /// A UM_ACTION message is consumed here, and its wParam is cast back to an ActionCode. For
        /// example, ExecuteAction(ActionCode.Print) arrives here with wParam equal to
        /// (uint)ActionCode.Print. All other messages go to the base procedure.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            UInt32 msg = (UInt32)m.Msg;
            if (msg==UM_ACTION)
            {
                executeAction((ActionCode)((Int32)m.WParam));
                return;
            }
            base.WndProc(ref m);
        }

        #endregion

        #region Modes

	    /// <summary>
	    /// Fixed name for the container itself. The caption, description, help page, image and
	    /// ConnectionNeed properties below forward to RealMode, so they describe the requested mode
	    /// even while a substitute is shown.
	    /// </summary>
	    public virtual string ModeName
	    {
            get { return "Main"; }
	    }

		/// <summary>
		/// ExportTo also uses this caption as the basis for the default file name and table name.
		/// </summary>
		public virtual string ModeCaption 
        {
            get 
            {
                if (this.RealMode != null)
                    return this.RealMode.ModeCaption;
                return string.Empty;
            }
		}

        public virtual string ModeDescription
        {
            get
            {
                if (this.RealMode != null)
                    return this.RealMode.ModeDescription;
                return string.Empty;
            }
        }

        public virtual string ModeHelpPage
        {
            get
            {
                if (this.RealMode != null)
                    return this.RealMode.ModeHelpPage;
                return string.Empty;
            }
        }

        /// <summary>
        /// -1 means no image when no mode is set.
        /// </summary>
        public virtual int ModeImageIndex
        {
            get
            {
                if (this.RealMode != null)
                    return this.RealMode.ModeImageIndex;
                return -1;
            }
        }

        public virtual bool ConnectionNeed
        {
            get 
            {
                if (this.RealMode != null)
                    return this.RealMode.ConnectionNeed;
                return false;
            }
        }

        /// <summary>
        /// The filter and grouping properties forward to ShowMode and read as false when nothing is
        /// shown.
        /// </summary>
        public virtual bool HasFilter 
        {
            get 
            {
                if (ShowMode == null)
                    return false;
                return ShowMode.HasFilter;
            }
        }

        /// <summary>
        /// Changing the filter changes the visible records, so the cached search is dropped and the
        /// next search starts over.
        /// </summary>
        public virtual bool ShowFilter 
        {
            get 
            {
                if (ShowMode == null)
                    return false;
                return ShowMode.ShowFilter;
            }
            set 
            {
                m_findText = null;
                if (ShowMode != null)
                    ShowMode.ShowFilter = value;
            }
        }

        public virtual bool HasGrouping
        {
            get
            {
                if (ShowMode == null)
                    return false;
                return ShowMode.HasGrouping;
            }
        }

        /// <summary>
        /// Grouping reorders the visible records, so its setter also drops the cached search.
        /// </summary>
        public virtual bool ShowGrouping
        {
            get
            {
                if (ShowMode == null)
                    return false;
                return ShowMode.ShowGrouping;
            }
            set
            {
                m_findText = null;
                if (ShowMode != null)
                    ShowMode.ShowGrouping = value;
            }
        }

        public virtual void ShowControl() 
        {
            m_findText = null;
            if (ShowMode != null)
                ShowMode.ShowControl();
        }

        /// <summary>
        /// Returns true with no shown mode, meaning nothing prevents the view from being hidden.
        /// </summary>
        public virtual bool HideControl() 
        {
            m_findText = null;
            if (ShowMode != null)
                return ShowMode.HideControl();
            return true;
        }

        /// <summary>
        /// Order matters: clear the search, notify every registered mode, uninitialize the old
        /// reader and store the new one. Dispose stops there. Otherwise the shown mode is
        /// re-evaluated between HideControl and ShowControl, so a substitute gives way to the real
        /// mode once a log is open. Then the record baseline is set, tracing starts for an active
        /// log, and the toolbar and ProjectChanged follow.
        /// </summary>
        public virtual void ResetData(LogReaderSQL reader, ResetDataReason reason) 
        {
            m_findText = null;
            foreach (IModeHandler mode in m_modes)
            {
                mode.ResetData(reader, reason);
            }
            
            // A failing UnInitialize is logged and swallowed, so the new reader is still
            // installed.
            if (m_logReader != null)
            {
                try
                {
                    m_logReader.UnInitialize();
                }
                catch (Exception ex)
                {
                    Settings.WriteLog(ex, false);
                }
            }
            m_logReader = reader;

            if (reason == ResetDataReason.Dispose)
            {
                return;                
            }

            // changeMode runs again with the same mode only so that getShowMode can pick a
            // different view for the new reader state.
            if (this.RealMode != null)
            {
                this.HideControl();
                this.changeMode(this.RealMode);
                this.ShowControl();
            }
            // For example, opening a log with 500 records sets the baseline to 500, so the first
            // trace update appends from index 500.
            if (this.m_logReader != null)
                m_logCount = m_logReader.Records.Count;
            else
                m_logCount = 0;

            if (this.m_logReader != null && this.m_logReader.IsActiveLog)
                this.startTrace();

            invalidateToolbar();
            this.OnProjectChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Forwarded to every registered mode, not only the shown one, so hidden modes stay in step
        /// with the reader.
        /// </summary>
        public virtual void AppendData(long startIndex) 
        {
            foreach (IModeHandler mode in m_modes)
            {
                mode.AppendData(startIndex);
            }
        }

        /// <summary>
        /// Pairs with ResumeControl around modal work: it clears the search, suspends the shown
        /// mode and pauses tracing without ending the thread.
        /// </summary>
        public virtual void SuspendControl() 
        {
            m_findText = null;
            if (ShowMode != null)
                ShowMode.SuspendControl();
            this.stopTrace();
        }

        /// <summary>
        /// Tracing restarts only if it is still possible; startTrace reuses a running thread or
        /// starts a new one.
        /// </summary>
        public virtual void ResumeControl() 
        {
            if (ShowMode != null)
                ShowMode.ResumeControl();
            if (this.traceEnable)
                this.startTrace();
        }

        /// <summary>
        /// Returns false when no mode is shown; otherwise the result is the shown mode's answer.
        /// </summary>
        public virtual bool SetActiveRecord(LogRecord record)
        {
            if (ShowMode != null)
                return ShowMode.SetActiveRecord(record);
            return false;
        }

        /// <summary>
        /// SaveVision and LoadVision go to every registered mode, including those not currently
        /// shown.
        /// </summary>
        public virtual void SaveVision() 
        {
            foreach (IModeHandler mode in m_modes)
            {
                mode.SaveVision();
            }
        }

        public virtual void LoadVision() 
        {
            foreach (IModeHandler mode in m_modes)
            {
                mode.LoadVision();
            }
        }


        /// <summary>
        /// If the new node changes which view getShowMode picks, the views are swapped with a hide
        /// and a show around changeMode. The header is then reset, and the node is passed to the
        /// shown mode.
        /// </summary>
        public virtual void ChangeNode(TreeNode node)
        {
            m_findText = null;
            if (this.getShowMode(m_realModeControl) != m_showModeControl)
            {
                if (m_showModeControl != null)
                    m_showModeControl.HideControl();
                this.changeMode(m_realModeControl);
                if (m_showModeControl != null)
                    m_showModeControl.ShowControl();
            }
            if (m_pageHeader != null)
                m_pageHeader.ResetData();
            if (ShowMode != null)
                ShowMode.ChangeNode(node);
        }

        /// <summary>
        /// Returns an empty array rather than null. A search then finds nothing, and FindText
        /// reports that no more matches were found.
        /// </summary>
        public virtual LogRecord[] GetVisibleRecords()
        {
            if (ShowMode != null)
                return ShowMode.GetVisibleRecords();
            return new LogRecord[0];
        }

        public virtual GridControl GetActiveGrid()
        {
            if (ShowMode != null)
                return ShowMode.GetActiveGrid();
            return null;
        }

        public virtual void Print()
        {
            if (ShowMode != null)
                ShowMode.Print();
        }

        public virtual bool CanExport
        {
            get
            {
                if (ShowMode != null)
                    return ShowMode.CanExport;
                return false;
            }
        }

        /// <summary>
        /// Called from ExportTo on a pool thread, with the progress dialog acting as the callback.
        /// </summary>
        public virtual void Export(Exporter exporter, Quest.DatabaseReader.SqlServer.PL.ICallbackHandler callback)
        {
            if (ShowMode != null)
                ShowMode.Export(exporter, callback);
        }

        /// <summary>
        /// For the file formats, the default file name comes from the caption with unsafe
        /// characters, spaces and dots turned into underscores. For example, "DML: dbo.Orders"
        /// becomes "DML__dbo_Orders.csv". For a database export, the target connection is
        /// remembered between exports. The export itself runs on a pool thread behind a modal
        /// progress dialog. A failure is captured, rethrown on the UI thread, logged and shown by
        /// the outer catch.
        /// </summary>
        public virtual void ExportTo(ExportFormat format)
        {
            try
            {
                // Nothing is asked of the user when the shown mode cannot export.
                if (!this.CanExport)
                    return;
                Exporter exporter = null;
                switch (format)
                {
                    case ExportFormat.Csv:
                    case ExportFormat.Html:
                    case ExportFormat.Xml:
                        {
                            string ext, filter;
                            switch (format)
                            {
                                case ExportFormat.Csv:
                                    ext = ".csv";
                                    filter = "CSV Document (*.csv)|*.csv";
                                    break;
                                case ExportFormat.Html:
                                    ext = ".html";
                                    filter = "HTML Document (*.htm;*.html)|*.htm;*.html";
                                    break;
                                case ExportFormat.Xml:
                                    ext = ".xml";
                                    filter = "XML Document (*.xml)|*.xml";
                                    break;
                                default:
                                    return;
                            }
                            m_dlgExportTo.Title = Settings.GetString("Title_ExportTo");
                            m_dlgExportTo.FileName = this.ModeCaption.Replace("/", "_").Replace("\\", "_").Replace(":", "_").Replace("*", "_").Replace("?", "_").Replace("\"", "_").Replace("<", "_").Replace(">", "_").Replace("|", "_").Replace(" ", "_").Replace(".", "_") + ext;
                            m_dlgExportTo.Filter = filter + "|" + "All files (*.*)|*.*";
                            if (m_dlgExportTo.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                            {
                                // File.Create overwrites an existing file of that name; if the
                                // save dialog is cancelled, exporter stays null and nothing is
                                // exported.
                                Stream strm = File.Create(m_dlgExportTo.FileName);

                                switch (format)
                                {
                                    case ExportFormat.Csv:
                                        exporter = new ExporterToCsv(false, strm);
                                        break;
                                    case ExportFormat.Html:
                                        exporter = new ExporterToHtm(false, strm);
                                        break;
                                    case ExportFormat.Xml:
                                        exporter = new ExporterToXml(false, strm);
                                        break;
                                    default:
                                        return;
                                }
                            }
                        }
                        break;
                    case ExportFormat.Database:
                        using (ExportToDbDialog dlg = new ExportToDbDialog())
                        {
                            if (m_exportToConnParams == null)
                            {
                                // On first use the target starts from the reader's connection with
                                // the database cleared, so the user chooses the destination
                                // database.
                                m_exportToConnParams = new ConnectParams(getConnectParams());
                                m_exportToConnParams.Database = string.Empty;
                            }
                            dlg.ConnectParams = m_exportToConnParams;
                            // The caption becomes a one-part name, which the exporter sends unquoted.
                            dlg.TableName = ModeCaption.Replace("/", "_").Replace(" ", "_").Replace(":", "_").Replace(".", "_");
                            if (dlg.ShowDialog(this) == DialogResult.OK)
                            {
                                // The connection confirmed in the dialog is kept for the next
                                // export to a database.
                                m_exportToConnParams = new ConnectParams(dlg.ConnectParams);
                                exporter = new ExporterToDB(false, m_exportToConnParams, dlg.TableName);
                            }
                        }
                        break;
                    default:
                        break;
                }
                if (exporter != null)
                {
                    this.Refresh();

                    ProgressDialog dlg = new ProgressDialog();
                    dlg.Text = Settings.GetString("Title_ExportTo");
                    Exception exception = null;
                    // The worker writes the captured exception variable, and the UI thread reads
                    // it only after ShowDialog returns, once the worker has closed the dialog.
                    ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                        try
                        {
                            try
                            {
                                Export(exporter, dlg);
                            }
                            catch (Exception ex)
                            {
                                exception = ex;
                            }
                            finally
                            {
                                // Closing the dialog in finally ensures the modal ShowDialog below
                                // returns even when Export throws.
                                dlg.CloseDialog();
                            }
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }
                    });
                    dlg.ShowDialog(this);
                    if (exception != null)
                    {
                        // Rethrown on the UI thread, so the catch below logs it and shows its
                        // message.
                        throw exception;
                    }
                }
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, false);
                MessageBoxAdv.ShowError(this, ex.Message);
            }
        }

        public virtual bool CanFindText
        {
            get
            {
                if (ShowMode != null)
                    return ShowMode.CanFindText;
                return false;
            }
        }

        /// <summary>
        /// Always false for the container.
        /// </summary>
        public bool IsBeginGroup
        {
            get { return false; }
        }

	    #endregion

        #region Class Find Tet Descriptor

        /// <summary>
        /// Searches a snapshot of the visible records and keeps its position between calls. Each
        /// Find scans from the saved index on a pool thread while a modal progress bar is shown. It
        /// stops at the first DML record that contains the text and moves the index past it, and at
        /// the end of the records it wraps back to 0.
        /// </summary>
        class FindTextDescriptor
        {
            private dmgProgressBar m_progress;
            private string m_text = string.Empty;
            private int m_startIndex;
            private LogRecord[] m_records;
            private LogRecord m_findResult;
            private bool m_canceled;

            public FindTextDescriptor(LogRecord[] records, string text)
            {
                m_text = text;
                m_records = records;
                m_startIndex = 0;
                m_findResult = null;
            }

            /// <summary>
            /// Static values are shared by all descriptors and initialized when the class is first
            /// used.
            /// </summary>
            private static Image m_progressImage = (Settings.Images.Actions.Images[0]);
            private static string m_progressText = Settings.GetString("Step_Find") + " ...";

            public LogRecord[] Records
            {
                get { return m_records; }
            }

            public string Text
            {
                get { return m_text; }
            }

            public LogRecord FindResult
            {
                get { return m_findResult; }
            }

            /// <summary>
            /// Integer percentage of the records already passed, for example 37 of 200 gives 3700 /
            /// 200 = 18. It needs at least one record, which Find checks before any call.
            /// </summary>
            private int Percent
            {
                get { return (m_startIndex * 100) / m_records.Length; }
            }

            /// <summary>
            /// Rewinds to the first record and, if a progress bar exists, starts its step again at
            /// 0 percent.
            /// </summary>
            public void Reset()
            {
                m_startIndex = 0;
                m_findResult = null;
                if (m_progress != null)
                {
                    m_progress.Initialize(100, Percent, Settings.GetString("Step_Find"));
                    m_progress.BeginStep(m_progressText, m_progressImage);
                }
            }

            /// <summary>
            /// Returns false only when the user cancelled. Empty records or empty text give true
            /// with a null result. The progress bar is created once and reused, and ShowDialog
            /// blocks until findExec closes it.
            /// </summary>
            public bool Find()
            {
                m_canceled = false;
                m_findResult = null;
                if (m_records != null && m_records.Length > 0 && m_text != string.Empty)
                {
                    if (m_progress == null)
                    {
                        m_progress = new dmgProgressBar();
                        m_progress.IsDetermined = true;
                    }
                    m_progress.Initialize(100, Percent, Settings.GetString("Step_Find"));
                    m_progress.BeginStep(m_progressText, m_progressImage);
                    ThreadPool.QueueUserWorkItem(this.findExec);
                    m_progress.ShowDialog();
                    m_canceled = m_progress.Canceled;
                }
                return !m_canceled;
            }

            /// <summary>
            /// Advances the progress bar one step each time the integer percentage changes, for
            /// example every 2 records out of 200. A match sets the result and moves the index past
            /// it. A cancel leaves the index where it stopped, so the next Find resumes there.
            /// </summary>
            private void findExec(object state)
            {
                m_findResult = null;
                int percent = Percent;
                while (m_startIndex < m_records.Length)
                {
                    if (m_progress.Canceled)
                        break;

                    LogRecord record = m_records[m_startIndex];
                    // Only DML records are searched, and TextExists receives the record by ref.
                    if (record.IsDML && record.Reader.TextExists(ref record, m_text))
                    {
                        m_findResult = record;
                        ++m_startIndex;
                        break;
                    }

                    if (percent != Percent)
                    {
                        m_progress.EndStep(true);
                        percent = Percent;
                    }
                    ++m_startIndex;
                }
                // Reaching the end, including right after a match on the last record such as index
                // 199 of 200, wraps the index to 0, so the next search restarts from the top.
                if (m_startIndex >= m_records.Length)
                    m_startIndex = 0;
                m_progress.CloseDialog();
            }
        }

        #endregion

    }
}
