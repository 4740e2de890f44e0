/*
 * Loads a SQL Server database's online transaction log into record, command and transaction
 * collections, and exposes the results and load state through read-only properties. LoadOnline
 * drives the whole load under a lock. It clears prior state, connects, and checks version,
 * sysadmin rights, database existence and settings. It then detects a server-side agent, reads
 * system tables, describes the log files, reads records, applies DDL and prepares records. Log
 * layout comes from sysfiles and DBCC LOGINFO, refined per detail through the agent's extended
 * procedures, which also yield LogLoadInfo tasks in m_openLoaders. Records come from agent block
 * reads (parsed inline or queued on m_loadQueue) or from DBCC LOG rows, and an exception during
 * the load clears state through UnInitialize before it is rethrown.
 */
using Quest.DatabaseReader.SqlServer.PL;
using Quest.DatabaseReader.SqlServer.PL.Memory;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using InstallEngine = Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard.InstallEngine;

namespace Quest.LogReader.SqlServer.PL
{
    /// <summary>
    /// Provides methods and properties for getting information about SQL Server transaction log
    /// </summary>
    public partial class LogReaderSQL
    {
        /// <summary>
        /// Кэш страниц может содержать от заданного числа 
        /// от PageMinSize байтов до PageMaxSize байтов данных 
        /// </summary>
        internal const int PageMinSize = 100000;
        internal const int PageMaxSize = 175000;

        internal const int MaxLoadedPages = 10; // Максимальное число страниц в памяти      

        /// <summary>
        /// The MinimalMemoryUsage setter checks this flag and refuses changes whenever m_records is
        /// non-null, so it can only change while no record collection exists.
        /// </summary>
        private bool m_minimalMemoryUsage = false; //Экономное использование памяти
        
        private MemoryPool m_memoryLog; // Менеджер памяти, выделяемой под лог-записи
        private MemoryPages m_memoryData; // Менеджер памяти под страницы к-рые будут прочитаны 

        private string m_dbname = string.Empty;
        private string m_server = string.Empty;

        private SqlConnection m_connection;
        private ConnectParams m_connParams;
        private LoadParameters m_loadParameters;
        private DatabaseInfo m_dbInfo;                     // Информация о БД

        /// <summary>
        /// The agent path appends one "Online log" area. Its lower bound is the smallest known
        /// FirstLsn of any log detail, and its upper bound is LogLSN.MaxValue.
        /// </summary>
        private List<LogArea> m_logAreas;                   // Cписок отсканированных областей (используется при release)
        private List<Stream> m_openStreams = new List<Stream>(); // Список открытых файловых потоков
        /// <summary>
        /// loadOnlineFilesInfoFromAgent fills this with one LogLoadInfo per log detail the agent
        /// returned a row for. Each one shares m_connection and carries the detail's handle,
        /// offset, parity, record count and first LSN.
        /// </summary>
        private List<LogLoadInfo> m_openLoaders = new List<LogLoadInfo>(); // Список отдельных задач по чтению лога
        
        /// <summary>
        /// When non-null, loadOnlineRecords queues each block it reads as a LoadTask instead of
        /// parsing it inline, and loadOnlineRecordsFromDBCC calls WaitEmpty on it before reading
        /// DBCC LOG rows.
        /// </summary>
        private ProcessQueue m_loadQueue = null; // Очередь задач на парсинг
        private DateTime m_startLoadTime; // Время запуска LoadOnline

        private bool m_parseDDL = true;                     // Признак необходимости разбора DDL
        private IDatabaseReader m_dbEndReader;              // Чтение системных таблиц в end-mark транзакции
        private IDatabaseReader m_dbBegReader;              // Чтение системных таблиц в beg-mark транзакции

        /// <summary>
        /// LoadOnline resets this to LogLSN.MaxValue at the start of every online load.
        /// </summary>
        private LogLSN m_forwardLsn;                        // LSN до которого разобран лог
        private LogLSN m_firstTruncatedLsn = LogLSN.MinValue; // Первый LSN лога, записи которого были не прочитаны 

        private SystemTables.SystemTables m_systables; //Системные таблицы в их состоянии на верхнюю границу лога
        private SortedList<long, LogLSN> m_objddls;                // Коллекция ddl-команд. Выполняется при разборе лога

        private LogRecordCollection m_records;              // Коллекция записей SQL-Log'а
        private LogCommandCollection m_commands;            // Коллекция логических команд SQL-Log'а
        private LogTransactionCollection m_transactions;    // Коллекция транзакций SQL-Log'а

        private DbPageStatCollection m_pageStat; // Статистика по страницам данных БД

        private List<LogFileInfo> m_logfiles;               // Список лог-файлов
        private LogSettings m_settings;                     // Настройки SQL-Log'а  

        private SPIDRecordDictionary m_spids;               // SPID-записи. 
        private StatisticInfo m_statistic;                  // Статистика, связанная с процессом отката

        /// <summary>
        /// LoadOnline sets forward to true and backward to false. IsActiveLog also requires forward
        /// to be true.
        /// </summary>
        private bool m_attachedForward;                     // SQL-Log открыт в "прямом" режиме; Для оффлайнового режима
        private bool m_attachedBackward;                    // SQL-Log открыт в "обратном" режиме. Для оффлайнового режима
        private bool m_agentInstalled;                      // Агент на сервере установлен. 
        /// <summary>
        /// LoadOnline fills this from the integer before the first dot of the server's
        /// ProductVersion, so a value beginning "9." gives 9. It stays 0 when the query or the
        /// parse fails, and 8 or below selects the agent handle query and DBCC LOG flag 4.
        /// </summary>
        private int m_serverVersion;                        // Версия сервера >> 24

        private bool m_WarningAboutUpgradedDatabaseShown = false;

        private byte[] parseBuffer = new byte[8060];

        /// <summary>
        /// Constructor
        /// </summary>
        public LogReaderSQL()
        {
            // Because finalization is suppressed here, the finalizer below (which calls
            // UnInitialize) runs only if the instance is re-registered with
            // GC.ReRegisterForFinalize. Otherwise cleanup comes from explicit UnInitialize calls,
            // such as those at the start of LoadOnline and on its failure.
            GC.SuppressFinalize(this);
        }

        ~LogReaderSQL()
        {
            UnInitialize();
        }

        /// <summary>
        /// Current connect parameters
        /// </summary>
        public ConnectParams ConnectParams
        {
            get
            {
                // The getter writes the current m_server back into the stored parameters before
                // returning them. Callers therefore see the server name LoadOnline settled on
                // after connecting, and an empty m_server leaves the parameters untouched.
                if (m_connParams != null && m_server != string.Empty)
                    m_connParams.Server = m_server;
                return m_connParams;
            }
        }

        /// <summary>
        /// Connection
        /// </summary>
        public SqlConnection Connection
        {
            get { return m_connection; }
        }

        /// <summary>
        /// Name of the current database
        /// </summary>
        public string Database
        {
            get { return m_dbname; }
        }

        /// <summary>
        /// Исходные данные для разбора лога 
        /// </summary>
        public DatabaseInfo DBInfo
        {
            get { return m_dbInfo; }
        }

        /// <summary>
        /// Name of the server
        /// </summary>
        public string Server
        {
            get { return m_server; }
        }

        /// <summary>
        /// Loading parameters
        /// </summary>
        public LoadParameters LoadParameters
        {
            get { return m_loadParameters; }
        }

        /// <summary>
        /// Коллекция записей SQL-Log'а
        /// </summary>
        public LogRecordCollection Records
        {
            get { return m_records; }
        }

        /// <summary>
        /// Коллекция логических команд SQL-Log'а
        /// </summary>
        public LogCommandCollection Commands
        {
            get { return m_commands; }
        }

        /// <summary>
        /// Коллекция транзакций SQL-Log'а
        /// </summary>
        public LogTransactionCollection Transactions
        {
            get { return m_transactions; }
        }

        /// <summary>
        /// Состояние лог файлов
        /// </summary>
        public LogFileInfo[] LogFiles
        {
            get
            {
                if (m_logfiles == null)
                    return null;
                // ToArray returns a new array, so callers can't add or remove files from the
                // reader's own list, although the LogFileInfo objects inside are shared. Null is
                // returned while no list exists.
                return m_logfiles.ToArray();
            }
        }

        /// <summary>
        /// Статистика, связанная с процессом отката
        /// </summary>
        public StatisticInfo Statistic
        {
            get { return m_statistic; }
        }

        /// <summary>
        /// Настройки SQL-Log'а
        /// </summary>
        public LogSettings LogSettings
        {
            get { return m_settings; }
        }

        /// <summary>
        /// SQL Server Version. 
        /// For server 2005 return 9.
        /// </summary>
        public int ServerVersion
        {
            get { return m_serverVersion; }
        }

        /// <summary>
        /// SQL-Log открыт в "прямом" режиме; Для оффлайнового режима 
        /// </summary>
        public bool IsAttachedForward
        {
            get { return m_attachedForward; }
        }

        /// <summary>
        /// SQL-Log открыт в "обратном" режиме. Для оффлайнового режима
        /// </summary>
        public bool IsAttachedBackward
        {
            get { return m_attachedBackward; }
        }

        /// <summary>
        /// Агент на сервере установлен. 
        /// </summary>
        public bool IsAgentInstalled
        {
            get { return m_agentInstalled; }
        }

        /// <summary>
        /// Проверка состояния (true) - оперативный лог, (false) - лог после DETACH
        /// </summary>
        public bool IsActiveLog
        {
            get
            {
                // The && chain short-circuits, so the cast to OnlineParameters is reached only
                // when LoadMode is OnLine. An offline load, a null connection, or an online load
                // without LoadActiveLog all give false.
                return (m_attachedForward && m_connection != null && m_loadParameters.LoadMode == LoadingMode.OnLine && ((OnlineParameters)m_loadParameters).LoadActiveLog);
            }
        }

        public LogLSN FirstTruncatedLsn { get { return m_firstTruncatedLsn; } }

        public bool ParseDDL { get { return m_parseDDL; } }

        /// <summary>
        /// Системные таблицы на конечный LSN
        /// Часть метода предоставления системных таблиц
        /// </summary>
        internal SystemTables.SystemTables SysTables
        {
            get { return m_systables; }
        }

        /// <summary>
        /// Экономное использование оперативной памяти. Если SET в (true), то в лог-записях не хранятся полные рекорды данных, а содержится
        /// позиция этой лог-записи в специальном поле LogRecord.Position.
        /// </summary>
        public bool MinimalMemoryUsage
        {
            get { return m_minimalMemoryUsage; }
            set
            {
                // Whenever a record collection exists the setter throws, so the storage mode has
                // to be chosen before a load creates m_records.
                if (m_records != null)
                {
                    throw new Exception("The Log Reader is open. Cannot set this property.");
                }
                m_minimalMemoryUsage = value;
            }
        }

        /// <summary>
        /// Менеджер памяти
        /// </summary>
        public MemoryPool Memory { get { return m_memoryLog; } }

        /// <summary>
        /// Загрузка оперативного лога с сервера
        /// </summary>
        /// <param name="parameters">Параметры загрузки</param>
        /// <param name="callback">Обработчик прогресса</param>
        public void LoadOnline(OnlineParameters parameters, Quest.DatabaseReader.SqlServer.PL.ICallbackHandler callback)
        {
            // The start of the load is logged before the lock is taken, so a call waiting on the
            // lock has already written its entry.
            Settings.WriteLog(LogSeverityLevel.Information, "Start load log: " + Environment.NewLine + parameters.ToString());
            // Locking on the instance serializes loads: a second LoadOnline waits until the first
            // finishes or fails before it clears state.
            lock (this)
            {
                // Earlier state is cleared first so that data from a previous load is never mixed
                // into this one.
                UnInitialize(); // Освобождает old data

                try
                {
                    // Начало загрузки
                    m_loadParameters = new OnlineParameters();
                    // The parameters are copied into a fresh OnlineParameters, so later changes to
                    // the caller's object don't affect this load. IsActiveLog relies on
                    // m_loadParameters being this type when LoadMode is OnLine.
                    m_loadParameters.Copy(parameters);
                    beginLoad();

                    // Копируем connectParams из parameters
                    m_dbname = parameters.ConnectParams.Database;
                    // m_server first takes the requested server name. After the sysadmin check it
                    // is overwritten with m_connParams.Server.
                    m_server = parameters.ConnectParams.Server;
                    // The version starts at 0 and is replaced only if the xp_msver query below
                    // succeeds.
                    m_serverVersion = 0;
                    m_attachedForward = true;
                    m_attachedBackward = false;
                    m_forwardLsn = LogLSN.MaxValue;

                    // Шаги загрузки
                    if (callback != null)
                        callback.InitSteps(
                            Settings.GetString("Step_ConnectToDb"),
                            Settings.GetString("Step_ReadSysTables"),
                            Settings.GetString("Step_ReadLogStrusture"),
                            Settings.GetString("Step_ReadLogRecords"),
                            Settings.GetString("Step_ReconstructSysChanges"),
                            Settings.GetString("Step_PrepareLogRecords")
                        );

                    // Установить соединение
                    if (callback != null)
                        callback.StartStep(0, Settings.GetString("Step_ConnectToDb") + " ...");

                    // A copy of the connection parameters is kept. This connection string uses
                    // Settings.ConnectionTimeout, while the connection created after the load
                    // calls GetConnectionString() without that argument.
                    m_connParams = new ConnectParams(parameters.ConnectParams);
                    m_connection = new SqlConnection(m_connParams.GetConnectionString(Settings.ConnectionTimeout));
                    m_connection.Open();
                    // Each cancellation check clears state with UnInitialize and returns normally
                    // instead of throwing, so the caller can only tell a cancel from success
                    // through callback.IsCanceled.
                    if (callback != null && callback.IsCanceled)
                    {
                        UnInitialize(); return;
                    }

                    #region Проверка лицензионных ограничений сервера
                    // The license status is checked only when this setting is on. Full continues,
                    // NotLicensed and Expired throw with a message naming the server, and any
                    // other status falls through the switch and the load goes on.
                    if ((Settings.CheckLiteSpeedServerLicense))
                    {
                        InstallEngine ie = new InstallEngine(m_connParams);
                        InstallEngine.LicenseStatus licenseStatus = ie.CheckLiteSpeedServerLicense();
                        switch (licenseStatus)
                        {
                            case InstallEngine.LicenseStatus.Full:
                                break;
                            case InstallEngine.LicenseStatus.NotLicensed:
                                throw new Exception(Settings.GetString("Error_ServerIsNotLicensed_NeedEnterpriseForOnLine", m_connParams.Server));
                            case InstallEngine.LicenseStatus.Expired:
                                throw new Exception(Settings.GetString("Error_ServerLicenseExpired", m_connParams.Server));
                        }
                    }
                    #endregion Проверка лицензионных ограничений сервера

                    SqlCommand cmd = m_connection.CreateCommand();
                    cmd.CommandTimeout = Settings.CommandTimeout;

                    // One command and one adapter are reused for the queries below; only
                    // CommandText changes between steps.
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);

                    // Определение версии сервера
                    cmd.CommandText = "EXEC master.dbo.xp_msver N'ProductVersion'";
                    // Any failure here, such as the procedure being missing or non-numeric text
                    // making Int32.Parse throw, is swallowed and leaves m_serverVersion at 0.
                    // Later branches treat 0 like a server of version 8 or below.
                    try
                    {
                        DataTable t = new DataTable();
                        sda.Fill(t);
                        if (t.Rows.Count == 1)
                        {
                            // The Rows.Count == 1 check skips parsing when xp_msver returns no row
                            // or several. Split always yields at least one element, so ws[0]
                            // exists.
                            String[] ws = (t.Rows[0]["character_value"].ToString().Split('.'));
                            if (ws.Length > 0)
                                m_serverVersion = Int32.Parse(ws[0]); //major version
                        }
                    }
                    catch
                    {
                        // default: 0
                    }

                    // Проверка прав и DatabaseExists
                    cmd.CommandText = "SELECT COALESCE(IS_SRVROLEMEMBER('sysadmin'), 0)";
                    // COALESCE turns a NULL from IS_SRVROLEMEMBER into 0, so role membership that
                    // can't be determined counts as not sysadmin and the load stops with an error.
                    if (!Convert.ToBoolean(cmd.ExecuteScalar()))
                        throw new Exception(Settings.GetString("Error_NotAdminRights"));
                    // Название сервера
                    m_server = m_connParams.Server;
                    // Проверка существования БД
                    cmd.CommandText = "SELECT DB_ID(N'" + m_dbname.Replace("'", "''") + "')";
                    // DB_ID returns NULL for an unknown name, and ExecuteScalar reports that as
                    // DBNull.Value. Single quotes in the name are doubled so that it fits inside
                    // the N'...' literal.
                    if (cmd.ExecuteScalar() == DBNull.Value)
                        throw new Exception(Settings.GetString("Error_DbNotExists", m_server, m_dbname));

                    // Проверка recovery model
                    try
                    {
                        // The recovery model and auto-shrink checks are informational. A failed
                        // query only logs a warning, and m_settings keeps whatever value it
                        // already held.
                        cmd.CommandText = "SELECT DATABASEPROPERTYEX(N'" + m_dbname.Replace("'", "''") + "', 'Recovery')";
                        m_settings.Recovery = cmd.ExecuteScalar().ToString();
                        Settings.WriteLog(LogSeverityLevel.Information, "Database Recovery Mode: " + m_settings.Recovery);
                    }
                    catch (Exception x)
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect Database Recovery Mode: " + x.Message);
                    }

                    // Проверка IsAutoShrink
                    try
                    {
                        cmd.CommandText = "SELECT DATABASEPROPERTY(N'" + m_dbname.Replace("'", "''") + "', 'IsAutoShrink')";
                        // Convert.ToBoolean maps 1 to true and 0 to false. A NULL result throws on
                        // conversion and ends up in the warning branch below.
                        m_settings.IsAutoShrink = Convert.ToBoolean(cmd.ExecuteScalar());
                        Settings.WriteLog(LogSeverityLevel.Information, string.Format("Database Auto Shrink: {0}", m_settings.IsAutoShrink));
                    }
                    catch (Exception x)
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect Database Auto Shrink: " + x.Message);
                    }

                    // Установлен ли агент
                    m_agentInstalled = false;
                    try
                    {
                        // The agent counts as installed when OBJECT_ID finds xp_qlr_version in
                        // master. The USE master in this batch changes the connection's database,
                        // and the later CHECKPOINT batch and loadOnlineStart switch back with
                        // their own USE.
                        cmd.CommandText = "USE master SELECT OBJECT_ID('xp_qlr_version')";
                        m_agentInstalled = !(cmd.ExecuteScalar() == DBNull.Value);
                    }
                    catch (Exception x)
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect Agent Installed: " + x.Message);
                    }
                    // An installed agent has its version tested. If the caller's parameters say an
                    // agent is expected but none was found, the load fails instead of falling back
                    // to DBCC.
                    if (m_agentInstalled)
                        testAgentVersion();
                    else if (parameters.IsAgentInstalled)
                        throw new Exception(Settings.GetString("Error_AgentNotInstalled"));

                    // Обновить чекпойнт
                    try
                    {
                        // CHECKPOINT runs in the target database, with the name bracketed by
                        // ScriptGenerator, before any log structure is read. Any error from it is
                        // ignored.
                        cmd.CommandText = "USE " + ScriptGenerator.GetBracketName(m_dbname) + " CHECKPOINT";
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }

                    // Чтение системных таблиц
                    if (callback != null)
                        callback.StartStep(1, Settings.GetString("Step_ReadSysTables") + " ...");

                    // The end reader uses the already open connection. Its DatabaseInfo supplies
                    // DatabaseId, which the agent path later passes to fn_virtualfilestats for
                    // servers above version 8.
                    m_dbEndReader = new DatabaseDataReader();
                    (m_dbEndReader as DatabaseDataReader).Open(m_connection, m_dbname);
                    // Получение информации о базе данных
                    m_dbInfo = m_dbEndReader.GetDatabaseInfo();

                    // Инициализация системных таблиц
                    m_systables = SystemTables.SystemTables.CreateInstance(this);
                    // Initialize receives the callback, so it can report progress, and
                    // cancellation is checked right after it returns.
                    m_systables.Initialize(m_dbEndReader, callback);
                    if (callback != null && callback.IsCanceled)
                    {
                        UnInitialize(); return;
                    }

                    #region Описание лог-файлов
                    // Log file layout is read only for an active-log load: with the agent it comes
                    // from DBCC LOGINFO plus agent queries for each detail, and without the agent
                    // from DBCC LOGINFO alone.
                    if (parameters.LoadActiveLog)
                    {
                        if (callback != null)
                            callback.StartStep(2, Settings.GetString("Step_ReadLogStrusture") + " ...");

                        if (m_agentInstalled)
                            loadOnlineFilesInfoFromAgent(callback);
                        else
                            loadOnlineFilesInfoFromDBCC(callback);

                        if (callback != null && callback.IsCanceled)
                        {
                            UnInitialize(); return;
                        }
                    }

                    // Backup files are described only with an agent and at least one listed file.
                    // This step reuses progress step 2 under its own label.
                    if (m_agentInstalled && parameters.LogBackupFiles.Count > 0)
                    {
                        if (callback != null)
                            callback.StartStep(2, Settings.GetString("Step_ReadBackupStrusture") + " ...");

                        loadBackupFilesInfo(string.Empty, parameters.LogBackupFiles, callback);
                        if (callback != null && callback.IsCanceled)
                        {
                            UnInitialize(); return;
                        }
                    }

                    // testLogGaps runs whether or not an active log or any backup was described.
                    testLogGaps(callback);
                    if (callback != null && callback.IsCanceled)
                    {
                        UnInitialize(); return;
                    }
                    #endregion Описание лог-файлов

                    #region Загрузка и разбор лога
                    if (callback != null)
                        callback.StartStep(3, Settings.GetString("Step_ReadLogRecords") + " ...");

                    // loadOnlineStart switches the connection to the target database and refreshes
                    // SPID data before any record is read.
                    loadOnlineStart();
                    // With an agent, records come from loadRecords. Without one, DBCC LOG is read
                    // only for an active-log load, so with no agent and LoadActiveLog off no
                    // records are read at this step.
                    if (m_agentInstalled)
                        loadRecords(callback);
                    else if (parameters.LoadActiveLog)
                        loadOnlineRecordsFromDBCC(callback);
                    if (callback != null && callback.IsCanceled)
                    {
                        UnInitialize(); return;
                    }

                    if (callback != null)
                        callback.StartStep(4, Settings.GetString("Step_ReconstructSysChanges") + " ...");

                    // applyDDL runs after every record source for this load has been read, and
                    // prepareRecords runs after it.
                    applyDDL(callback);
                    if (callback != null && callback.IsCanceled)
                    {
                        UnInitialize(); return;
                    }
                    if (callback != null)
                        callback.StartStep(5, Settings.GetString("Step_PrepareLogRecords") + " ...");

                    prepareRecords(0, callback);
                    if (callback != null && callback.IsCanceled)
                    {
                        UnInitialize(); return;
                    }

                    finishLoad(true);
                    #endregion Загрузка и разбор лога

                    // The loading connection is closed and replaced by a new SqlConnection that
                    // isn't opened here and is built without the load timeout argument.
                    // m_connection therefore stays non-null, which IsActiveLog checks.
                    m_connection.Close();
                    // Открытие отдельного соединения
                    m_connection = new SqlConnection(m_connParams.GetConnectionString());
                    // Only an active-log load calls AppendFromDBCC after the reconnect.
                    if (parameters.LoadActiveLog)
                        AppendFromDBCC();
                }
                catch
                {
                    // Any exception clears the partly loaded state and is rethrown with throw;,
                    // which keeps the original stack trace.
                    UnInitialize();
                    throw;
                }
            } // lock
        }

        /// <summary>
        /// Builds load tasks file by file. It gets each file's handle, runs the agent's loginfo
        /// over the whole file, and matches each returned row to a detail by FSeqNo, copying
        /// UsedSize, RecordCount and FirstLSN into it and adding a LogLoadInfo. Rows whose FSeqNo
        /// matches no detail still count toward progress but produce no task.
        /// </summary>
        private void loadOnlineFilesInfoFromAgent1(ICallbackHandler callback)
        {
            // Вычисляем информацию о логовых файлах без использования агента
            loadOnlineFilesInfoFromDBCC(callback);
            if (callback != null && callback.IsCanceled)
                return;

            SqlCommand cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            // Детализация
            int totalCount = 0, curCount = 0, lastProg = 0;
            // totalCount is the number of details across all files. Progress is (details of
            // earlier files + rows read in this file) × 100 / totalCount: with two 20-detail files
            // and 10 rows of the second read, that is (20 + 10) × 100 / 40 = 75.
            foreach (LogFileInfo logFile in m_logfiles)
                totalCount += logFile.Details.Length;
            foreach (LogFileInfo logFile in m_logfiles)
            {
                // Servers reporting version 8 or lower, including an undetected version of 0, get
                // the handle from xp_qlr_logfile with the physical file name passed as Unicode
                // bytes. Later servers read FileHandle from sys.fn_virtualfilestats for the
                // database and file IDs.
                if (m_serverVersion <= 8)
                {
                    // Build Handle
                    string arg1 = DataReader.ValueToSqlString(Encoding.Unicode.GetBytes(logFile.FileName));
                    cmd.CommandText = "EXEC master..xp_qlr_logfile " + arg1;
                }
                else
                    cmd.CommandText = String.Format("SELECT FileHandle FROM master.sys.fn_virtualfilestats({0},{1})"
                        , m_dbInfo.DatabaseId, logFile.FileId);

                SqlDataReader reader = cmd.ExecuteReader();
                try
                {
                    if (reader.Read())
                    {
                        object o = reader.GetValue(0);
                        // The handle may arrive as binary or as a number. Binary is read with
                        // DataReader.ReadIntBE over its full length, anything else goes through
                        // Convert.ToInt32, and with no row the handle keeps its previous value.
                        if (o is byte[])
                            logFile.Handle = (int)DataReader.ReadIntBE(((byte[])o), 0, ((byte[])o).Length);
                        else
                            logFile.Handle = Convert.ToInt32(o);
                    }
                }
                finally
                {
                    reader.Close();
                }

                // Build LogFile Info
                cmd.CommandText = "EXEC master..xp_qlr_loginfo " + logFile.Handle;
                int curFileCount = 0;
                SqlDataReader r = cmd.ExecuteReader();
                try
                {
                    while (r.Read())
                    {
                        int seqNo;
                        seqNo = Convert.ToInt32(r["FSeqNo"]);

                        foreach (LogDetailInfo detail in logFile.Details)
                        {
                            if (detail.SeqNo == seqNo)
                            {
                                detail.UsedSize = Convert.ToInt64(r["UsedSize"]);
                                detail.RecordCount = Convert.ToInt64(r["RecordCount"]);
                                SQL_LSN firstLSN;
                                // Only a 10-byte binary is mapped onto SQL_LSN. NULL or any other
                                // length falls back to a default SQL_LSN.
                                if (r["FirstLSN"] is byte[] && ((byte[])r["FirstLSN"]) .Length == 10)
                                    firstLSN = (SQL_LSN)DataReader.ReadStruct((byte[])r["FirstLSN"], 0, typeof(SQL_LSN));
                                else 
                                    firstLSN = new SQL_LSN();
                                detail.FirstLsn = new LogLSN(firstLSN);

                                LogLoadInfo info = new LogLoadInfo(LogLoadInfo.LogLoadType.Database, detail);
                                info.Parity = detail.Parity;
                                info.Offset = detail.Offset;
                                info.Handle = logFile.Handle;
                                info.Connection = m_connection;
                                info.RecordCount = detail.RecordCount;
                                info.FirstLsn = detail.FirstLsn;
                                // The break ends the detail search once the matching sequence
                                // number is found, so each row adds at most one task.
                                m_openLoaders.Add(info);
                                break;
                            }
                        }

                        // Детализация
                        curFileCount++;
                        if (callback != null)
                        {
                            int prog = ((curCount + curFileCount) * 100) / totalCount;
                            if (prog != lastProg)
                            {
                                lastProg = prog;
                                callback.ProgressStep(lastProg);
                            }
                            // Cancelling breaks the row loop, the finally closes the reader, and
                            // the check after it also leaves the file loop.
                            if (callback.IsCanceled)
                                break;
                        }
                    }
                }
                finally
                {
                    r.Close();
                }

                // Детализация
                curCount += logFile.Details.Length;
                if (callback != null && callback.IsCanceled)
                    break;
            }

            // Зарегистрировать новую область логовых записей
            LogLSN minFirstLSN = LogLSN.MaxValue;
            // The area starts at the smallest FirstLsn that isn't LogLSN.MinValue across all
            // details, including details that were never queried, or at LogLSN.MaxValue if none
            // qualifies. It is registered even after a cancel during the agent queries.
            foreach (LogFileInfo logFile in m_logfiles)
                foreach (LogDetailInfo detail in logFile.Details)
                    if (detail.FirstLsn != LogLSN.MinValue && detail.FirstLsn < minFirstLSN)
                        minFirstLSN = detail.FirstLsn;
            m_logAreas.Add(new LogArea(minFirstLSN, LogLSN.MaxValue, "Online log"));
        }

        /// <summary>
        /// Reads the layout through DBCC LOGINFO, then asks the agent about each used detail from
        /// the last sorted position to the first. It fills FirstLsn, plus UsedSize and RecordCount
        /// on a full scan, and adds a LogLoadInfo for each detail that returned a row, then
        /// registers one online log area from the collected first LSNs.
        /// </summary>
        private void loadOnlineFilesInfoFromAgent(ICallbackHandler callback)
        {
            // Вычисляем информацию о логовых файлах без использования агента
            loadOnlineFilesInfoFromDBCC(callback);
            if (callback != null && callback.IsCanceled)
                return;

            SqlCommand cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            // Сначала укажем конкретные детали
            // Детализация
            List<LogDetailInfo> allDetails = new List<LogDetailInfo>();
            // Only details with a positive SeqNo are queried. The list is sorted by
            // LogDetailInfo's own ordering and then walked from the end.
            foreach (LogFileInfo logFile in m_logfiles)
                foreach (LogDetailInfo detail in logFile.Details)
                    if (detail.SeqNo > 0)
                        allDetails.Add(detail);
            allDetails.Sort();
            // Progress is curCount × 100 / totalCount with integer division, so 3 of 8 details
            // gives 37. When totalCount is 0 the loop body never runs, so the division is never
            // reached.
            int totalCount = allDetails.Count; // Детализация
            int curCount = 0, lastProg = 0;

            // Пройдем по всем файлам в обратном порядке. Так мы сначала найдем конец.
            // Открываем информацию о логовых файлах
            for (int i = allDetails.Count - 1; i >= 0; i--)
            {
                LogDetailInfo detail = allDetails[i];

                // Открываем файл и получим его реальный Handle
                if (detail.Owner.Handle <= 0)
                {
                    if (m_serverVersion <= 8)
                    {
                        // Build Handle
                        string arg1 = DataReader.ValueToSqlString(Encoding.Unicode.GetBytes(detail.Owner.FileName));
                        cmd.CommandText = "EXEC master..xp_qlr_logfile " + arg1;
                    }
                    else
                        cmd.CommandText = String.Format("SELECT FileHandle FROM master.sys.fn_virtualfilestats({0},{1})"
                            , m_dbInfo.DatabaseId, detail.Owner.FileId);

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        if (reader.Read())
                        {
                            object o = reader.GetValue(0);
                            if (o is byte[])
                                detail.Owner.Handle = (int)DataReader.ReadIntBE(((byte[])o), 0, ((byte[])o).Length);
                            else
                                detail.Owner.Handle = Convert.ToInt32(o);
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }

                // Get Log File Info with SeqNum
                bool fullScan = Settings.SearchDepth > 0;
                // With handle 5, offset 8192 and a full scan, the batch reads EXEC
                // master..xp_qlr_loginfo 5, 8192, 1.
                cmd.CommandText = String.Format("EXEC master..xp_qlr_loginfo {0}, {1}, {2}", detail.Owner.Handle, detail.Offset, fullScan ? "1" : "0");
                SqlDataReader r = cmd.ExecuteReader();
                try
                {
                    // Only the first row is used. A detail with no row gets no task and keeps its
                    // previous FirstLsn.
                    if (r.Read())
                    {
                        // При полном сканировании будем также прочитывать размер и число записей
                        if (fullScan)
                        {
                            detail.UsedSize = Convert.ToInt64(r["UsedSize"]);
                            detail.RecordCount = Convert.ToInt64(r["RecordCount"]);
                        }

                        SQL_LSN firstLSN;
                        if (r["FirstLSN"] is byte[] && ((byte[])r["FirstLSN"]).Length == 10)
                            firstLSN = (SQL_LSN)DataReader.ReadStruct((byte[])r["FirstLSN"], 0, typeof(SQL_LSN));
                        else
                            firstLSN = new SQL_LSN();
                        detail.FirstLsn = new LogLSN(firstLSN);

                        LogLoadInfo info = new LogLoadInfo(LogLoadInfo.LogLoadType.Database, detail);
                        info.Parity = detail.Parity;
                        info.Offset = detail.Offset;
                        info.Handle = detail.Owner.Handle;
                        info.Connection = m_connection;
                        info.RecordCount = detail.RecordCount;
                        info.FirstLsn = detail.FirstLsn;
                        m_openLoaders.Add(info);

                        // Детализация
                        if (callback != null)
                        {
                            curCount++;
                            int prog = (curCount * 100) / totalCount;
                            if (prog != lastProg)
                            {
                                lastProg = prog;
                                callback.ProgressStep(lastProg);
                            }
                            // This break leaves the for loop directly, because it sits in an if
                            // inside try rather than in an inner loop. The finally still closes
                            // the reader.
                            if (callback.IsCanceled)
                                break;
                        }
                    }
                }
                finally
                {
                    r.Close();
                }

                // Детализация
                if (callback != null && callback.IsCanceled)
                    break;
            }

            // Зарегистрировать новую область логовых записей
            LogLSN minFirstLSN = LogLSN.MaxValue;
            foreach (LogFileInfo logFile in m_logfiles)
                foreach (LogDetailInfo detail in logFile.Details)
                    if (detail.FirstLsn != LogLSN.MinValue && detail.FirstLsn < minFirstLSN)
                        minFirstLSN = detail.FirstLsn;
            m_logAreas.Add(new LogArea(minFirstLSN, LogLSN.MaxValue, "Online log"));
        }

        /// <summary>
        /// Describes log files without the agent. sysfiles rows for log files fill a master table,
        /// DBCC LOGINFO rows fill a detail table, and a DataRelation on fileid groups each file's
        /// rows, so each LogFileInfo gets one LogDetailInfo per LOGINFO row before it is appended
        /// to m_logfiles.
        /// </summary>
        private void loadOnlineFilesInfoFromDBCC(ICallbackHandler callback)
        {
            // Создадим структуру данных для считывания информации о файлах лога
            DataSet set = new DataSet();
            DataTable master = set.Tables.Add("master");
            master.Columns.Add("fileid", typeof(int));
            master.Columns.Add("name", typeof(string));
            master.Columns.Add("filename", typeof(string));
            master.Columns.Add("size", typeof(string));
            master.Columns.Add("maxsize", typeof(string));
            master.Columns.Add("growth", typeof(string));

            DataTable detail = set.Tables.Add("detail");
            detail.Columns.Add("fileid", typeof(int));
            detail.Columns.Add("filesize", typeof(long));
            detail.Columns.Add("startoffset", typeof(long));
            detail.Columns.Add("fseqno", typeof(int));
            detail.Columns.Add("status", typeof(int));
            detail.Columns.Add("createlsn", typeof(string));
            detail.Columns.Add("parity", typeof(int));
            // Relations.Add with these arguments also creates constraints, so every detail row
            // must refer to a fileid already in master, which is why master is filled first. Fill
            // adds any result columns that aren't declared here.
            DataRelation reMasterDetail = set.Relations.Add("relation", master.Columns["fileid"], detail.Columns["fileid"]);

            SqlCommand cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            cmd.CommandType = CommandType.Text;
            // Size, maxsize and growth come back as display text: pages times 8 with a KB suffix,
            // Unlimited for a maxsize of -1, and growth as a percentage or in KB depending on a
            // status bit.
            cmd.CommandText = "select  name, fileid, filename, filegroup = filegroup_name(groupid), 'size' = convert(nvarchar(15), convert (bigint, size) * 8) + N' KB', 'maxsize' = (case maxsize when -1 then N'Unlimited' else convert(nvarchar(15), convert (bigint, maxsize) * 8) + N' KB' end), 'growth' = (case status & 0x100000 when 0x100000 then convert(nvarchar(15), growth) + N'%' else convert(nvarchar(15), convert (bigint, growth) * 8) + N' KB' end) from sysfiles where status & 0x40 = 0x40 order by fileid ";

            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            sda.Fill(master);

            cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            cmd.CommandType = CommandType.Text;
            // The database name is embedded in an N'...' literal with its single quotes doubled.
            cmd.CommandText = "DBCC LOGINFO (N'" + m_dbname.Replace("'", "''") + "')";

            sda = new SqlDataAdapter(cmd);
            sda.Fill(detail);

            foreach (DataRow mrow in master.Rows)
            {
                LogFileInfo file = new LogFileInfo();

                file.FileId = Convert.ToInt32(mrow["fileid"]);
                file.Name = mrow["name"].ToString().Trim();
                file.FileName = mrow["filename"].ToString().Trim();
                // Size is text such as '1024 KB', so its integer part times 1024 gives bytes:
                // 1048576 in that example.
                file.Size = DataReader.GetIntPart(mrow["size"].ToString()) * 1024;
                file.MaxSize = mrow["maxsize"].ToString().Trim();
                file.Growth = mrow["growth"].ToString().Trim();

                DataRow[] drows = mrow.GetChildRows(reMasterDetail);
                foreach (DataRow drow in drows)
                {
                    // AddDetail receives the offset and sequence number, and the remaining fields
                    // are copied from the same LOGINFO row. Convert throws on a NULL in any of
                    // these columns.
                    LogDetailInfo dtail = file.AddDetail(Convert.ToInt64(drow["startoffset"]), Convert.ToInt32(drow["fseqno"]));
                    dtail.SeqNo = Convert.ToInt32(drow["fseqno"]);
                    dtail.Size = Convert.ToInt64(drow["filesize"]);
                    dtail.Offset = Convert.ToInt64(drow["startoffset"]);
                    dtail.Status = Convert.ToInt32(drow["status"]);
                    dtail.Parity = Convert.ToInt32(drow["parity"]);
                    dtail.CreateLsn = drow["createlsn"].ToString().Trim();
                }

                // Files are appended to m_logfiles, which must already exist. The agent paths then
                // update these same objects.
                m_logfiles.Add(file);
            }
            set.Dispose();
        }

        /// <summary>
        /// Running USE on the shared connection sets the database context for the queries that
        /// follow, after earlier batches switched it to master.
        /// </summary>
        private void loadOnlineStart()
        {
            SqlCommand cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            cmd.CommandText = "USE " + ScriptGenerator.GetBracketName(m_dbname);
            cmd.ExecuteNonQuery();

            // Загрузка информации о транзакциях
            RefreshSPIDFromServer();
        }

        /// <summary>
        /// Rebuilds records from row fragments. A row with 0 in column 2 starts a record, taking
        /// its LSN from column 0 and data from column 3, and later rows append their column 3
        /// bytes. Each record is added when the next one starts and once after the last row, and a
        /// handle of 0 reads nothing.
        /// </summary>
        private void loadOnlineRecordsOld(LogLoadInfo loadInfo)
        {
            if (loadInfo.Handle == 0)
                return;
            SqlCommand cmd = loadInfo.Connection.CreateCommand();
            cmd.CommandText = "EXEC master..xp_qlr_logread " + loadInfo.Handle + ", " + loadInfo.Offset;

            SqlDataReader r = cmd.ExecuteReader();
            try
            {
                LogLSN tmpLSN = null;
                Byte[] tmpBuffer = null;
                while (r.Read())
                {
                    // Continuation rows that arrive before any start row are dropped, because
                    // tmpLSN is still null.
                    if (r.GetInt32(2) == 0)
                    {
                        // New Log Record
                        if (tmpLSN != null)
                            addRecord(new LogRecord(this, tmpBuffer, 0, tmpBuffer.Length, tmpLSN));

                        SqlBinary lsn = r.GetSqlBinary(0);
                        tmpLSN = new LogLSN(lsn.Value);
                        SqlBinary data = r.GetSqlBinary(3);
                        tmpBuffer = data.Value;
                    }
                    else if (tmpLSN != null)
                    {
                        // Continiue ReadData Log Record
                        tmpBuffer = DataReader.ConcatBytes(tmpBuffer, r.GetSqlBinary(3).Value);
                    }
                }
                // New Log Record - Last Action
                if (tmpLSN != null)
                    addRecord(new LogRecord(this, tmpBuffer, 0, tmpBuffer.Length, tmpLSN));
            }
            finally
            {
                r.Close();
            }
        }

        /// <summary>
        /// Reads whole log blocks through the agent, with 1 as the third argument. Each row's first
        /// column is a block whose header is mapped onto LOG_BLOCK_HEADER, and the block goes to
        /// m_loadQueue as a LoadTask or straight to readBlockDataEx. A handle of 0 reads nothing.
        /// </summary>
        private void loadOnlineRecords(LogLoadInfo loadInfo)
        {
            if (loadInfo.Handle == 0)
                return;
            SqlCommand cmd = loadInfo.Connection.CreateCommand();
            cmd.CommandText = "EXEC master..xp_qlr_logread " + loadInfo.Handle + ", " + loadInfo.Offset + ", 1";

            SqlDataReader r = cmd.ExecuteReader();
            try
            {
                Byte[] data = null;
                while (r.Read())
                {
                    // The value is cast to byte[] directly, so a NULL in this column throws
                    // InvalidCastException.
                    data = (byte[])r.GetValue(0);
                    LOG_BLOCK_HEADER hdr = (LOG_BLOCK_HEADER)DataReader.ReadStruct(data, 0, typeof(LOG_BLOCK_HEADER));
                    // As for a block read from the file: the version is in the restored first bytes.
                    hdr.ServerVersion = DataReader.ReadInt16(data, 0);
                    // With a queue, parsing is left to the LoadTask. Without one, the block is
                    // parsed here before the next row is read.
                    if (m_loadQueue != null)
                        m_loadQueue.AddTask(new LoadTask(this, hdr, data));
                    else
                        readBlockDataEx(hdr, data);
                }
            }
            finally
            {
                r.Close();
            }
        }

        /// <summary>
        /// Reads records without the agent. After the queue check it refreshes SPID data, runs DBCC
        /// LOG for the database into a DataTable, and hands the rows to addRecords with the
        /// callback.
        /// </summary>
        private void loadOnlineRecordsFromDBCC(ICallbackHandler callback)
        {
            // WaitEmpty is called before any DBCC rows are added, so this step starts only after
            // it returns.
            if (m_loadQueue != null)
                m_loadQueue.WaitEmpty();

            // Загрузка информации о транзакциях
            RefreshSPIDFromServer();

            // Загрузка записей лога из DBCC LOG
            DataTable data = new DataTable();
            SqlCommand cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            cmd.CommandType = CommandType.Text;
            int dblFlags;
            // A ServerVersion of 8 or lower, including the 0 left when detection failed, selects
            // flag 4. Anything higher selects -1.
            if (ServerVersion <= 8)
                dblFlags = 4; //DBCC_LOG4
            else
                dblFlags = -1; // undocumented
            cmd.CommandText = "DBCC LOG (N'" + m_dbname.Replace("'", "''") + "', " + dblFlags + ")";

            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            // Fill loads the whole DBCC LOG result into the table before addRecords processes any
            // row.
            sda.Fill(data);

            addRecords(data, callback);
        }
    }
}
