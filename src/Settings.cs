using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

using Quest.Windows.Utils.Network;
using QUIL = Quest.Windows.Utils.Logger.Logger;
using Quest.LogReader.SqlServer.UI.Dialogs;
using static Quest.LogReader.SqlServer.UI.Reports.Reporting;
using Quest.LogReader.SqlServer.UI;
using Quest.Windows.Utils;
using Quest.LogReader.SqlServer.PL;

using Quest.LogReader.SqlServer.Resources;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;

using Quest.LogReader.SqlServer.RegistryHelper;

namespace Quest.LogReader.SqlServer
{
    public static class Settings
    {
        #region Selection of deleted items
        /// <summary>
        /// These flags default to true and live only in memory. None of them is part of the saved
        /// options.
        /// </summary>
        private static bool s_showConfirmations = true;
        private static bool s_allowRecoverTable = true;
        private static bool s_allowCheckLicense = true;

        /// <summary>
        /// Message about deleting rows: confirmation, about wrong entered 'generation period'
        /// </summary>
        public static bool ShowConfirmations
        {
            get { return s_showConfirmations; }
            set { s_showConfirmations = value; }
        }

        /// <summary>
        /// Enable of ability to restore tabel structure
        /// </summary>
        public static bool AllowRecoverTable
        {
            get { return s_allowRecoverTable; }
            set { s_allowRecoverTable = value; }
        }
        /// <summary>
        /// Enable of ability to validate Liscense
        /// </summary>
        public static bool AllowCheckLicense
        {
            get { return s_allowCheckLicense; }
            set { s_allowCheckLicense = value; }
        }

        #endregion


        #region Options

        /// <summary>
        /// Delegate used to load or save the options externally
        /// </summary>
        public delegate bool OptionsSaver(NameValueCollection options);

        /// <summary>
        /// Notifies that the options have been changed
        /// </summary>
        public static event EventHandler OptionsChanged
        {
            add { e_optionsChanged += value; }
            remove { e_optionsChanged -= value; }
        }
        private static EventHandler e_optionsChanged = null;

        private static event OptionsSaver e_optionsLoad;

        /// <summary>
        /// Subscribe to this event to intercept the loading of Log Reader options
        /// </summary>
        public static event OptionsSaver OnOptionsLoad
        {
            add { e_optionsLoad += value; }
            remove { e_optionsLoad -= value; }
        }

        private static event OptionsSaver e_optionsSave;

        /// <summary>
        /// Subscribe to this event to intercept the saving of Log Reader options
        /// </summary>
        public static event OptionsSaver OnOptionsSave
        {
            add { e_optionsSave += value;  }
            remove { e_optionsSave -= value; }
        }

        /// <summary>
        /// Use this method to notify interested parties that the options have changed
        /// </summary>
        public static void RaiseOptionsChangedEvent()
        {
            // Handlers of this and the other static events get a null sender.
            if (e_optionsChanged != null)
            {
                e_optionsChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When true, LoadOptions and SaveOptions return false unless the matching event has a
        /// subscriber, and the registry is never used.
        /// </summary>
        private static bool s_useExternalOptions = false;
        /// <summary>
        /// If set to true then you must subscribe to the OnOptionsLoad and OnOptionsSave
        /// events to load and save the options
        /// </summary>
        public static bool UseExternalOptions
        {
            get { return s_useExternalOptions; }
            set { s_useExternalOptions = value; }
        }


        /// <summary>
        /// Returns the object with the options values
        /// </summary>
        public static NameValueCollection GetOptionsList()
        {
            //This is a convenient way that allows us iterate through the options without repeating ourselves
            //Each Add to the NameValue list is the Key of the option and it's current value, by using the same Key
            //in the LoadOptions method we can set the values of this object then iterate through it
            NameValueCollection options = new System.Collections.Specialized.NameValueCollection();

            // Zero means refresh is off and is stored as -1. Any other interval is stored in
            // seconds, e.g. 5 s gives "5". SetOptionsList reads it back with int.TryParse, so a
            // fractional value such as "2.5" is skipped on load.
            if (s_refreshInterval == TimeSpan.Zero)
            {
                options.Add("RefreshInterval", "-1");
            }
            else
            {
                options.Add("RefreshInterval", s_refreshInterval.TotalSeconds.ToString());
            }
            // These keys must match the case labels in SetOptionsList after lowering. LoadOptions
            // looks up only the keys present in this list.
            options.Add("SearchDepth", s_searchDepth.ToString());
            options.Add("ShowUncommited", s_showUncommitedTransactions.ToString());
            options.Add("ParseDDL", s_parseDDL.ToString());
            options.Add("AllowQueryBackup", s_allowQueryBackup.ToString());
            options.Add("PaperKind", s_paperKind.ToString());
            options.Add("ExportFormat", s_exportFormat.ToString());

            return options;
        }

        /// <summary>
        /// Given an object containing options, set the corresponding options values in this class using the
        /// string 'key' as a switch case
        /// </summary>
        public static void SetOptionsList(NameValueCollection options)
        {
            // Keys are matched after Trim and ToLower, so "SearchDepth" and " searchdepth " are
            // the same, and unknown keys are ignored. A value that fails to parse skips that key
            // and leaves the current setting unchanged. A key added twice reads back as
            // comma-joined values such as "5,10", which fails to parse.
            for (int i = 0; i < options.Count; ++i)
            {
                string key = options.GetKey(i);
                string value = options[key];

                switch (key.Trim().ToLower())
                {
                    case "refreshinterval":
                        int refreshInterval;
                        if (!int.TryParse(value, out refreshInterval))
                        {
                            continue;
                        }
                        if (refreshInterval == -1)
                        {
                            //-1 is setting for turning off refresh
                            s_refreshInterval = TimeSpan.Zero;
                        }
                        else
                        {
                            // Assigned directly rather than through RefreshInterval, so that
                            // setter's 100 ms floor does not apply here. 0 gives a zero interval
                            // and a negative number gives a negative one.
                            s_refreshInterval = new TimeSpan(0, 0, refreshInterval);
                        }
                        break;
                    case "searchdepth":
                        int searchDepth;
                        if (!int.TryParse(value, out searchDepth))
                        {
                            continue;
                        }
                        // Assigned directly, so the SearchDepth setter's clamp to 0 does not apply
                        // and a negative value is kept.
                        s_searchDepth = searchDepth;
                        break;
                    case "showuncommited":
                        bool showUncommitedTransactions;
                        if (!bool.TryParse(value, out showUncommitedTransactions))
                        {
                            continue;
                        }
                        s_showUncommitedTransactions = showUncommitedTransactions;

                        break;
                    case "parseddl":
                        bool parseddl = false;
                        if (!bool.TryParse(value, out parseddl))
                        {
                            continue;
                        }
                        s_parseDDL = parseddl;
                        break;
                    case "allowquerybackup":
                        bool allowquerybackup = false;
                        if (!bool.TryParse(value, out allowquerybackup))
                        {
                            continue;
                        }
                        s_allowQueryBackup = allowquerybackup;
                        break;
                    case "paperkind":
                        try
                        {
                            // Enum.Parse is case-sensitive here. It also accepts numeric text,
                            // including numbers with no named member. Any parse error skips the
                            // key.
                            s_paperKind = (PaperKind)Enum.Parse(typeof(PaperKind), value);
                        }
                        catch
                        {
                            continue;
                        }
                        break;
                    case "exportformat":
                        try
                        {
                            s_exportFormat = (ExportFormat)Enum.Parse(typeof(ExportFormat), value);
                        }
                        catch
                        {
                            continue;
                        }
                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// This method will save options to registry or use external.
        /// </summary>
        public static bool SaveOptions()
        {
            // Built from the current values, so an external saver always receives the complete
            // set.
            NameValueCollection options = GetOptionsList();
            
            if (s_useExternalOptions)
            {
                if (e_optionsSave != null)
                {
                    // With several subscribers every one runs, but only the last return value is
                    // reported.
                    return e_optionsSave(options);
                }
                else
                {
                    // External storage is selected but nothing handles it, so nothing is written.
                    return false;
                }
            }

            //Save to Registry
            for (int i = 0; i < options.Count; i++)
            {
                string key = options.GetKey(i);
                string value = options[key];

                // Every value is written as text under RegistryPath. The first read of
                // RegistryPath creates the key.
                Quest.LogReader.SqlServer.RegistryHelper.RegistryHelper.SetValue(RegistryPath, key, value, true);
            }

            return true;
        }

        /// <summary>
        /// This method will load options from the registry or use external.
        /// </summary>
        /// <returns></returns>
        public static bool LoadOptions()
        {
            // The current values act as defaults. A loader or registry entry overrides only the
            // keys it supplies, and missing entries keep what is already set.
            NameValueCollection options = GetOptionsList();

            //Load External
            if (s_useExternalOptions)
            {
                if (e_optionsLoad != null)
                {
                    // The handler fills this same collection in place. On false, or with no
                    // handler, the settings are left untouched.
                    if (!e_optionsLoad(options))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                for (int i = 0; i < options.Count; i++)
                {
                    string key = options.GetKey(i);
                    object value = Quest.LogReader.SqlServer.RegistryHelper.RegistryHelper.GetValue(RegistryPath, key);
                    if (value != null)
                    {
                        // Registry values are turned into text so SetOptionsList parses them the
                        // same way as external ones.
                        options[key] = value.ToString();
                    }
                }
            }

            // OptionsChanged is not raised here. Callers that need it call
            // RaiseOptionsChangedEvent.
            SetOptionsList(options);
            return true;
        }


        /// <summary>
        /// Specifies the interval between refreshes of the dataset for SqlTracker
        /// </summary>
        private static TimeSpan s_refreshInterval = new TimeSpan(0, 0, 5);
        public static TimeSpan RefreshInterval
        {
            get { return s_refreshInterval; }
            set
            {
                // 100 ms or less turns refresh off by storing zero, e.g. 100 ms gives zero and 101
                // ms is kept. Zero is saved as -1.
                if (value.TotalMilliseconds > 100)
                {
                    s_refreshInterval = value;
                }
                else
                {
                    s_refreshInterval = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Specifies the maximum number of Log records to process at one on log file.
        /// </summary>
        private static int s_searchDepth = 100000;
        public static int SearchDepth
        {
            get { return s_searchDepth; }
            set
            {
                // Negative depths are clamped to 0.
                if (value >= 0)
                {
                    s_searchDepth = value;
                }
                else
                {
                    s_searchDepth = 0;
                }
            }
        }


        /// <summary>
        /// Specifies the maximum size of a BLOB column to pick up from the Log Records
        /// </summary>
        private static Int64 s_blobMaxSize = 8000;
        public static Int64 BlobMaxSize
        {
            get { return s_blobMaxSize; }
            set
            {
                // Negative sizes clamp to 0. This value is not in GetOptionsList, so it is neither
                // saved nor loaded with the other options.
                if (value >= 0)
                {
                    s_blobMaxSize = value;
                }
                else
                {
                    s_blobMaxSize = 0;
                }
            }
        }

        private static bool s_showUncommitedTransactions = true;
        public static bool ShowUncommitedTransactions
        {
            get { return s_showUncommitedTransactions; }
            set { s_showUncommitedTransactions = value; }
        }

        private static bool s_parseDDL = true;
        public static bool ParseDDL
        {
            get { return s_parseDDL; }
            set { s_parseDDL = value; }
        }

        private static bool s_allowQueryBackup = true;
        public static bool AllowQueryBackup
        {
            get { return s_allowQueryBackup; }
            set { s_allowQueryBackup = value; }
        }

        private static PaperKind s_paperKind = System.Drawing.Printing.PaperKind.A4;
        public static PaperKind PaperKind
        {
            get { return s_paperKind; }
            set { s_paperKind = value; }
        }

        private static ExportFormat s_exportFormat = ExportFormat.Csv;
        public static ExportFormat ExportFormat
        {
            get { return s_exportFormat; }
            set { s_exportFormat = value; }
        }

        public static string GetOptionsInfo()
        {
            // Gives one line such as "RefreshInterval: 5, SearchDepth: 100000, ..." in the order
            // of GetOptionsList.
            StringBuilder returnVal = new StringBuilder();

            NameValueCollection options = GetOptionsList();
            foreach (string key in options.AllKeys)
            {
                if (returnVal.Length > 0)
                    returnVal.Append(", ");
                returnVal.Append(key + ": " + options[key]);
            }

            return returnVal.ToString();
        }
        #endregion

        #region Logging

        public static event EventHandler<LogEventArgs> LogEvent
        {
            add { e_logEvent += value; }
            remove { e_logEvent -= value; }
        }
        private static EventHandler<LogEventArgs> e_logEvent = null;

        private static void OnLogEvent(LogEventArgs e)
        {
            if (e_logEvent != null)
	        {
                e_logEvent(null, e); 
	        }
        }

        public static void WriteLog(Exception ex, bool showExcepion)
        {
            // Subscribers see the entry first. Setting Handled suppresses both the file log and
            // the error dialog.
            LogEventArgs lea = new LogEventArgs(ex, showExcepion);
            OnLogEvent(lea);
            if (lea.Handled)
            {
                return;
            }

            Logger.Write(ex, false);

            if (showExcepion)
            {
                // ShowDialog blocks the calling thread until the user closes the error window.
                using (ErrorForm errorForm = new ErrorForm())
                {
                    errorForm.ShowException(ex);
                    errorForm.ShowDialog();
                }
            }
        }

        public static void WriteLog(LogSeverityLevel severity, string message)
        {
            LogEventArgs e = new LogEventArgs(severity, message);
            // Setting Handled in a subscriber keeps the message out of the log file.
            OnLogEvent(e);
            if (e.Handled)
            {
                return;
            }

            // Any severity without its own case is logged as Info.
            SeverityLevels level;
            switch (severity)
            {
                case LogSeverityLevel.Error:
                    level = SeverityLevels.Error;
                    break;
                case LogSeverityLevel.Warning:
                    level = SeverityLevels.Warning;
                    break;
                case LogSeverityLevel.Information:
                    level = SeverityLevels.Info;
                    break;
                default:
                    level = SeverityLevels.Info;
                    break;
            }

            Logger.Write(message, level);
        }

        private static QUIL s_logger;

        /// <summary>
        /// Private logging object, use static methods to log
        /// </summary> 
        private static QUIL Logger
        {
            get
            {
                // Created on first use and kept for the life of the process. The log goes to a
                // per-application folder under the common application data folder, which is
                // created if absent.
                if (s_logger == null)
                {
                    //Create our Log file name
                    string logFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    // An empty common folder falls back to the ALLUSERSPROFILE variable. That path
                    // is used only if it already exists.
                    if (logFile == "")
                    {
                        //Windows NT original has no CSIDL_COMMON_APPDATA
                        string appDataPath = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");

                        //Use CSIDL_COMMON_DOCUMENTS\Application Data
                        if (appDataPath != null)
                        {
                            appDataPath += "\\Application Data";
                            if (Directory.Exists(appDataPath))
                            {
                                logFile = appDataPath;
                            }
                        }
                    }

                    if (logFile != "")
                    {
                        logFile = logFile + "\\Quest Software\\" + AppName;

                        if (!Directory.Exists(logFile))
                        {
                            Directory.CreateDirectory(logFile);
                        }
                    }

                    // If no folder was found, logFile is still empty here, which gives the
                    // drive-rooted path \LogReader.log.
                    logFile += "\\LogReader.log";

                    s_logger = QUIL.New(AppName, logFile);
                }
                return s_logger;
            }
        }
        #endregion

        #region Activity Info

        public static event EventHandler<ActivityEventArgs> ActivityInfo
        {
            add { e_activityInfo += value; }
            remove { e_activityInfo -= value; }
        }
        private static EventHandler<ActivityEventArgs> e_activityInfo = null;
        /// <summary>
        /// Notify activity info listeners of activity 
        /// </summary>
        /// <param name="activityType">User in search for indentifying similar activities</param>
        /// <param name="description">Description to the activity </param>
        public static void NotifyActivity(string activityType, string description)
        {
            // With no subscribers the activity is dropped and nothing is logged.
            if (e_activityInfo != null)
            {
                e_activityInfo(null, new ActivityEventArgs(activityType, description));
            }
        }

        #endregion

        #region App Properties

        /// <summary>
        /// The name of this assembly
        /// </summary>
        public static string AppName
        {
            get
            {
                // Read from the resources on each call. It is part of the registry key and of the
                // log and config folders, so changing this string moves where settings are kept.
                return GetString("ApplicationName");
            }
        }

        /// <summary>
        /// Returns the list of registered servers
        /// </summary>
        private static List<ConnectParams> m_registeredServers = new List<ConnectParams>();
        public static List<ConnectParams> RegisteredServers
        {
            // Every caller gets the same list instance, so changes made through it are shared.
            get { return m_registeredServers; }
        }

        private static bool s_isPlugin = false;
        /// <summary>
        /// Determine whether this assembly is running inside the Log Reader GUI 
        /// </summary>
        public static bool IsPlugin
        {
            get { return s_isPlugin; }
            set { s_isPlugin = value; }
        }

        private static bool s_fullVersion = true;
        /// <summary>
        /// Determines whether this is the Standalone version of Log Reader for SQL Server
        /// </summary>
        public static bool FullVersion
        {
            get { return s_fullVersion; }
            set { s_fullVersion = value; }
        }

        private static string s_registryPath = string.Empty;
        /// <summary>
        /// Returns the full registry path for our app. 
        /// Includes our root and key but does not include a leading backslash
        /// </summary> 
        internal static string RegistryPath
        {
            get
            {
                //If this is the first time we have tried to retrieve this path then 
                //create the registry key if it does not already exist
                if (s_registryPath == string.Empty)
                {
                    s_registryPath = "HKEY_CURRENT_USER\\SOFTWARE\\Quest Software\\" + AppName;

                    if (!Quest.LogReader.SqlServer.RegistryHelper.RegistryHelper.KeyExists(s_registryPath))
                    {
                        Quest.LogReader.SqlServer.RegistryHelper.RegistryHelper.CreateKey(s_registryPath);
                    }
                }

                return s_registryPath;
            }
        }

        private static string s_tempDir = null;
        /// <summary>
        /// Returns a directory for use by Log Reader to store temporary files etc...
        /// </summary>
        public static string GetTempDirectory()
        {
            // Cached after the first call and the folder is created only then. If it is removed
            // later, it is not recreated.
            if (s_tempDir == null)
            {
                //Use the system temp directory defined in the TEMP environment variable
                s_tempDir = System.IO.Path.GetTempPath();
                s_tempDir = System.IO.Path.Combine(s_tempDir, "Quest Software");

                //create our sub folder in the temp directory
                Directory.CreateDirectory(s_tempDir);
            }

            return s_tempDir;
        }


        /// <summary>
        /// Returns a unique random filename based on the System Temp directory.
        /// </summary>
        public static string GetTempFileName()
        {
            // Only builds the name; no file is created. The GUID makes a clash with an existing
            // file unlikely.
            return System.IO.Path.Combine(GetTempDirectory(), Guid.NewGuid().ToString() + ".tmp");
        }
        #endregion

        #region File paths
        private static string s_configFileName = null;
        /// <summary>
        /// Returns the name of the config file used for LiteSpeed Log Reader settings
        /// </summary>
        public static string ConfigFileName
        {
            get
            {
                //If we have attempted to create the file name before then return it
                if (s_configFileName == null)
                {
                    //Create our Config file name
                    s_configFileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    s_configFileName = s_configFileName + "\\Quest Software\\" + AppName;
                    //If it doesn't exist then create our sub folder
                    if (!Directory.Exists(s_configFileName))
                    {
                        Directory.CreateDirectory(s_configFileName);
                    }
                    s_configFileName += "\\QuestLogReader.config";
                }

                return s_configFileName;
            }
        }

        /// <summary>
        /// Returns the path of the common app data directory shared by all users
        /// </summary>
        public static string CommonAppDataDirectory
        {
            get
            {
                // Uses a fixed folder name, unlike the log and config paths, which use AppName.
                // The folder is not created here.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                        + "\\Quest Software\\Log Reader for SQL Server";
            }
        }
        
        #endregion

        #region Timeouts

        /// <summary>
        /// Command timeout in seconds
        /// </summary>
        public static int CommandTimeout
        {
            get
            {
                // Both timeouts are fixed and cannot be changed at run time.
                return 300;
            }
        }

        /// <summary>
        /// Connection timeout in seconds
        /// </summary>
        public static int ConnectionTimeout
        {
            get
            {
                return 60;
            }
        }

        #endregion

        #region Multimedia Data
        private static ImagesContainer s_images = null;
        public static ImagesContainer Images
        {
            get
            {
                if (s_images == null)
                {
                    s_images = new ImagesContainer();
                }
                return s_images;
            }
        }
        #endregion


        #region Localization
        public static string GetString(string Key)
        {
            // Never returns null, because a missing key gives the marker text instead.
            return Resource.GetResString(Key);
        }

        public static string GetString(string Key, params object[] param)
        {
            // string.Format throws a FormatException when the text refers to more arguments than
            // were passed.
            return string.Format(GetString(Key), param);
        }

        private static ResourceHelper s_resourceHelper;

        private static ResourceHelper Resource
        {
            get
            {
                // Loaded once from this assembly. The embedded name must equal NameOfResource
                // exactly, or the first lookup throws.
                if (s_resourceHelper == null)
                {
                    Assembly assembly = typeof(Settings).Assembly;

                    s_resourceHelper = new ResourceHelper(assembly, NameOfResource);
                }
                return s_resourceHelper;
            }
        }

        internal static string NameOfResource
        {
            get
            {
                // Both halves must together match the name under which the strings file is
                // embedded.
                return Settings.DefaultNamespace + ".Resource.Strings.resources";
            }
        }

        internal static string DefaultNamespace
        {
            get
            {
                return "Quest.LogReader.SqlServer";
            }
        }
        #endregion

        #region Help
        public delegate void HelpRequestEventHandler(object sender, HelpRequestEventArgs e);
        public static event HelpRequestEventHandler HelpRequested
        {
            add { e_helpRequested += value; }
            remove { e_helpRequested -= value; }
        }
        private static HelpRequestEventHandler e_helpRequested = null;
        private static HelpFile s_help = null;
        public static void ShowHelp()
        {
            ShowHelp(string.Empty);
        }
        public static void ShowHelp(string pageName)
        {
            try
            {
                // Subscribers get the first chance to show help. Setting Handled skips the
                // built-in help file.
                if (e_helpRequested != null)
                {
                    HelpRequestEventArgs e = new HelpRequestEventArgs(pageName);
                    e_helpRequested(null, e);
                    if (e.Handled)
                    {
                        return;
                    }
                }

                if (s_help == null)
                {
                    s_help = new HelpFile();
                }
                s_help.ShowHelp(pageName);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing help file, is shown in a message box instead of
                // being thrown.
                MessageBox.Show(ex.Message);
            }
        }

        public class HelpRequestEventArgs : EventArgs
        {
            private bool m_handled;
            public bool Handled
            {
                get { return m_handled; }
                set { m_handled = value; }
            }

            private string m_helpPage;
            public string HelpPage
            {
                get { return m_helpPage; }
            }

            public HelpRequestEventArgs(string helpPage)
            {
                m_helpPage = helpPage;
            }
        }

        /// <summary>
        /// Contains all methods to display Help in a Help File
        /// </summary> 
        public class HelpFile
        {
            private string m_fileName = string.Empty;

            public HelpFile()
            {
                // The help file is looked up next to the executable that started the process, not
                // next to this assembly.
                m_fileName = System.IO.Path.Combine(Application.StartupPath, "QuestLogReader.chm");
            }

            ///<summary>
            /// Shows a topic from the specified HTML Help file.
            ///</summary> 
            ///<param name="pageName">Page name to show.</param>
            public void ShowHelp(string pageName)
            {

                if (!System.IO.File.Exists(m_fileName))
                {
                    throw new FileNotFoundException(string.Format("Help file '{0}' not found.", m_fileName), m_fileName);
                }

                HelpNavigator helpLocation;
                // An empty page name opens the table of contents. Any other name is treated as a
                // topic inside the file.
                if (pageName != string.Empty)
                {
                    helpLocation = HelpNavigator.Topic;
                }
                else
                {
                    helpLocation = HelpNavigator.TableOfContents;
                }

                Control activeWindow;
                if (Form.ActiveForm != null)
                {
                    activeWindow = Form.ActiveForm;
                }
                else
                {
                    // Help.ShowHelp needs a parent control, so a new control is used when no form
                    // is active.
                    activeWindow = new Control();
                }
                Help.ShowHelp(activeWindow, m_fileName, helpLocation, pageName);
            }
        }
        #endregion

        #region Remote Service

        internal static string RequiredServerVersion
        {
            get
            {
                return "8";
            }
        }

        internal static string RequiredAgentVersion
        {
            get
            {
                return "1.10";
            }
        }


        /// <summary>
        /// Determine whether the destination
        /// Remote Service version is compatible with current DLL version? 
        /// </summary> 
        internal static bool TestAgentVersion(string version)
        {
            // Components are compared as numbers, not text: "1.9" is older than "1.10", while
            // "1.10.0" and "2.0" pass. A single-component string such as "2", or non-numeric text,
            // makes the Version constructor throw.
            Version currentVersion = new Version(RequiredAgentVersion);
            Version remoteVersion = new Version(version);

            return (remoteVersion.CompareTo(currentVersion) >= 0);
        }

        internal static string GetExtendedStoredProcedurePath(PlatformType platform)
        {
            // The DLLs are looked up in this assembly's folder, which can differ from the startup
            // folder.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string assemblyLocation = Path.GetDirectoryName(assembly.Location);

            switch (platform)
            {
                case PlatformType.X64:
                    return Path.Combine(assemblyLocation, "xp_QuestLogReader_x64.dll");
                case PlatformType.IA64:
                    return Path.Combine(assemblyLocation, "xp_QuestLogReader_ia64.dll");
                // Platforms without their own case use the default file name, the same as
                // ExtendedStoredProcedureDll.
                default:
                    return Path.Combine(assemblyLocation, "xp_QuestLogReader.dll");
            }
        }

        internal static string ExtendedStoredProcedureDll
        {
            get
            {
                return "xp_QuestLogReader.dll";
            }
        }

        /// <summary>
        /// Path used by remote service to generic functionality callbacks. This path is internal to service.
        /// </summary>
        internal static string RemoteComponentPath
        {
            get
            {
                return @"c:\MyServiceProject.exe";
            }
        }

        /// <summary>
        /// Remote server service name. This path is internal to service.
        /// </summary>
        internal static string RemoteComponentDll
        {
            get
            {
                return "MyServiceProject.exe";
            }
        }

        /// <summary>
        /// Remote server service name. This path is internal to service.
        /// </summary>
        internal static string RemoteServiceName
        {
            get
            {
                // Removes every ".exe", e.g. "MyServiceProject.exe" gives "MyServiceProject".
                return RemoteComponentDll.Replace(".exe", "");
            }
        }
        #endregion

        #region License

        private static string s_licenseKey = string.Empty;
        public static string LicenseKey
        {
            get { return s_licenseKey; }
            set { s_licenseKey = value; }
        }

        private static string s_licenseSite = string.Empty;
        public static string LicenseSite
        {
            get { return s_licenseSite; }
            set { s_licenseSite = value; }
        }

        private static string s_licenseText = string.Empty;
        public static string LicenseText
        {
            get { return s_licenseText; }
            set { s_licenseText = value; }
        }

        private static bool s_checkLiteSpeedServerLicense = false;
        public static bool CheckLiteSpeedServerLicense
        {
            get { return s_checkLiteSpeedServerLicense; }
            set { s_checkLiteSpeedServerLicense = value; }
        }
        #endregion

        #region ColorScheme

        private static ColorSchema s_colorSchema = new ColorSchema();
        public static ColorSchema ColorSchema
        {
            // A single shared instance that cannot be replaced; callers change its members
            // instead.
            get { return Settings.s_colorSchema; }
        }

        public static Color BoxColor
        {
            get
            {
                return Color.FromArgb(173, 219, 255);
            }
        }

        public static Color LegendaBackColor
        {
            get
            {
                return Color.FromArgb(232, 242, 251);
            }
        }

        public static Color SubHeaderForeColor
        {
            get
            {
                return Color.Black;
            }
        }

        #region ChatColors

        internal class ChartColors
        {
            public static readonly Color yellow = Color.FromArgb(250, 253, 105);
            public static readonly Color green = Color.FromArgb(123, 224, 0);
            public static readonly Color blue = Color.FromArgb(0, 160, 246);
        }
        #endregion

        #endregion


        #region TabPainter
        private static TabPainter s_tabPainter;
        /// <summary>
        /// Null unless a host assigns a painter.
        /// </summary>
        public static TabPainter CustomTabPainter
        {
            get { return s_tabPainter; }
            set { s_tabPainter = value; }
        }

        private static bool s_showTabControlCloseButton = false;
        public static bool ShowTabControlCloseButton
        {
            get { return s_showTabControlCloseButton; }
            set { s_showTabControlCloseButton = value; }
        }

        private static bool s_tabControlCloseButtonEnabled = false;
        public static bool TabControlCloseButtonEnabled
        {
            get { return s_tabControlCloseButtonEnabled; }
            set { s_tabControlCloseButtonEnabled = value; }
        }

        /// <summary>
        /// Occurs when the close button of for the Log Reader TabControl is clicked.
        /// </summary>
        public static event EventHandler TabControlCloseButtonClick
        {
            add { e_tabControlCloseButtonClick += value; }
            remove { e_tabControlCloseButtonClick -= value; }
        }
        private static EventHandler e_tabControlCloseButtonClick;

        /// <summary>
        /// Calls the external CloseButtonClick for LogReader.WinForms.TabControl with CloseButton enabled.
        /// </summary>
        public static void OnTabControlCloseButtonClick(object sender, EventArgs e)
        {
            // Unlike the other events here, the caller's sender is passed through.
            if (e_tabControlCloseButtonClick != null)
            {
                e_tabControlCloseButtonClick(sender, e);
            }
        }
        #endregion
    }
}
