/*
 * Builds Transact-SQL that replays (redo) or reverses (undo) operations recovered from SQL Server
 * transaction log records, plus the transaction wrapper around a whole script. The GetRedoSQL and
 * GetUndoSQL entry points lock the record's reader and, for DML records, decode the row values
 * into an ObjectInfo. They then switch on the DML operation or DDL command type and append
 * statements to a StringBuilder. DDL branches hand off to the GetCreate builders for tables,
 * indexes, statistics, keys and user types, which read metadata from reader.SysTables at a chosen
 * LSN. Identifiers go through GetBracketName, literals through escapeQuotes and getSqlString, and
 * failures surface as Exception with a localized Settings message.
 */
using System;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
    /// <summary>
    /// Некоторые функции генерации скрипта отмена/ повтор
    /// </summary>
    public abstract class ScriptGenerator
    {
        /// <summary>
        /// Сгенерить SQL вставить в начало результирующего скрипта для воспроизведения/отката DML команд с учетом местоположения файлов данных
        /// </summary>
        public static string ScriptInfo
        {
            get
            {
                return "/*" + Environment.NewLine +
                       Settings.GetString("Comment_ScriptHead", DateTime.Now, Settings.AppName) + Environment.NewLine + "*/" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Сгенерить SQL вставить в начало результирующего скрипта для воспроизведения/отката DML команд или
        /// в начало скрипта, результирующего из последовательности DML -> DDL -> DML...
        /// </summary>
        public static string ScriptStart
        {
            get
            {
                // XACT_ABORT ON makes SQL Server roll back the whole open transaction when any
                // statement raises a run-time error, so a partly failing script leaves no
                // half-applied changes. The transaction is named after Settings.AppName with all
                // spaces removed, because a transaction name must be a single identifier; an
                // AppName of "My Tool" gives BEGIN TRANSACTION MyTool. The trailing GO ends the
                // batch so the generated statements start in a batch of their own.
                return 
                    "SET XACT_ABORT ON" + Environment.NewLine +
                    "BEGIN TRANSACTION " + Settings.AppName.Replace(" ", "") + Environment.NewLine +
                    "GO" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Сгенерить SQL вставить в конец результирующего скрипта для воспроизведения/отката DML команд или
        /// в конец скрипта, результирующего из последовательности DML -> DDL -> DML...
        /// </summary>
        public static string ScriptStop
        {
            get
            {
                // Pairs with ScriptStart: the COMMIT builds the name from the same space-stripped
                // AppName, so the two names match as long as the setting is unchanged between the
                // calls. The leading GO closes the last generated batch before the commit.
                // XACT_ABORT is switched off afterwards so the session setting does not carry over
                // into anything run after the script.
                return 
                    "GO" + Environment.NewLine +
                    "COMMIT TRANSACTION " + Settings.AppName.Replace(" ", "") + Environment.NewLine +
                    "SET XACT_ABORT OFF" + Environment.NewLine +
                    "GO" + Environment.NewLine;
            }
        }
        
        /// <summary>
        /// Сгенерить SQL создания колонок в CREATE / ALTER TABLE.
        /// (CREATE TABLE <table> ([id] [int] NULL) или ALTER TABLE <table> ADD [id] [int] NULL))
        /// </summary>
        /// <param name="lsn">LSN записи журнала</param>
        /// <param name="table">Реконструируемая таблица</param>
        /// <param name="fullDefinition">Скрипт создания фактической таблицы или скрипт создания из лога</param>
        /// <returns>Скрипт</returns>
        public static string GetCreateTableSQL(LogReaderSQL reader, LogLSN lsn, ObjectInfo table, bool fullDefinition)
        {
            // Computed columns are dropped unless fullDefinition is true, and the rest keep their
            // table order. For columns id, name and a computed total, fullDefinition false keeps
            // only id and name, while true keeps all three.
            var columns = new System.Collections.Generic.List<ColumnInfo>();
            foreach (var column in table.Columns)
                if (!column.IsComputed || fullDefinition)
                    columns.Add(column);
            var sb = new StringBuilder();
            // The table name is schema-qualified by the ObjectInfo overload of GetBracketName, so
            // owner dbo and name Orders become [dbo].[Orders].
            sb.Append("CREATE TABLE " + GetBracketName(table) + " (");
            sb.Append(Environment.NewLine);
            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                // Each column starts on its own line with a leading space. A computed column is
                // written as its name followed by "as" and an expression, which
                // GetColumnDefinition reads from stored comment text instead of writing a type.
                sb.Append(" " + GetBracketName(column.Name) + " ");
                if (column.IsComputed)
                    sb.Append("as ");
                // fullDefinition is passed on, so identity, rowguidcol, collation and nullability
                // appear only in the full form. lsn is the point in the log at which user type
                // names and computed expressions are resolved.
                sb.Append(GetColumnDefinition(reader, lsn, table.ID, column, fullDefinition));
                // Every column but the last gets a comma, and the last closes the list with ")".
                // Two columns give " [id] int," then " [name] ...)". This method always uses line
                // breaks and has no compact mode.
                if (i < columns.Count - 1)
                    sb.Append(",");
                else
                    sb.Append(")");
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Сгенерить SQL создания индекса, статистики или XML индекса
        /// (CREATE INDEX (STATISTICS) <индекс> ON <таблица> (список колонок) WITH...)
        /// </summary>
        /// <param name="reader">Объект чтения лога</param>
        /// <param name="lsn">LSN записи журнала</param>
        /// <param name="table">Таблица - владелец индекса</param>
        /// <param name="index">Индекс (статистика, XML индекс)</param>
        /// <param name="noServiceSymbols">Не использовать служебные символы в скрипте</param>
        /// <returns>Скрипт</returns>
        public static string GetCreateIndexSQL(LogReaderSQL reader, LogLSN lsn, ObjectInfo table, IndexInfo index, bool noServiceSymbols)
        {
            // The index must have at least one column; a null index, a null Columns array or an
            // empty one ends here with the generic cannot-generate-script error, before anything
            // is written.
            if (index == null || index.Columns == null || index.Columns.Length == 0)
                throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data.

            // The owning table is checked the same way, because every branch below writes its
            // bracketed name and the XML branch reads its ID.
            if (table == null || table.Columns == null || table.Columns.Length == 0)
                throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data.

            var sb = new StringBuilder();

            // Three shapes are produced: an XML index; a CREATE STATISTICS statement when the
            // Statistics status flag is set; otherwise an ordinary index that may be unique,
            // clustered or nonclustered. The XML test comes first, so an XML index never reaches
            // the statistics branch even if that flag is also set.
            if (index.Type == IndexType.XMLIndex)
            {
                // An XML index is built on exactly one xml column; any other column count is
                // treated as inconsistent data and nothing is generated.
                if (index.Columns.Length != 1)
                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Wrong data.

                // The single column name is bracketed once here because both the ON clause and the
                // primary-index match below refer to that one column.
                string columnName = GetBracketName(index.Columns[0].Name);

                sb.Append("CREATE ");
                // XmlIndexType.Prime gives CREATE PRIMARY XML INDEX. Every other XML type is a
                // secondary index and also needs the USING XML INDEX clause built further down.
                if (index.XmlType == XmlIndexType.Prime)
                    sb.Append("PRIMARY ");
                sb.Append("XML INDEX " + GetBracketName(index.Name));
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                // In compact mode (noServiceSymbols true) the ON clause follows on the same line
                // after a space; otherwise it starts a new line. The same choice is made before
                // each later clause.
                sb.Append("ON " + GetBracketName(table));
                sb.Append(" (" + columnName + ")");
                if (index.XmlType != XmlIndexType.Prime)
                {
                    // Найти первичный индекс - нужен при создании вторичного индекса.
                    IndexInfo primeIndex = null;
                    // The table's indexes are read from the system tables as of lsn, so the
                    // primary XML index is found in the state the log describes, not in the live
                    // database. A match must be a one-column primary XML index on the same column
                    // Id as this secondary index, and the first match wins.
                    IndexInfo[] indexes = reader.SysTables.GetObjectIndexes(lsn, table.ID);
                    foreach (var currIndex in indexes)
                        if (currIndex.Type == IndexType.XMLIndex && currIndex.XmlType == XmlIndexType.Prime &&
                            currIndex.Columns != null && currIndex.Columns.Length == 1 && currIndex.Columns[0].Id == index.Columns[0].Id)
                        {
                            primeIndex = currIndex;
                            break;
                        }
                    // Without the primary XML index name no valid secondary definition can be
                    // written, so generation stops instead of emitting a partial statement.
                    if (primeIndex == null)
                        throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No information about the prime index.

                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("USING XML INDEX " + GetBracketName(primeIndex.Name));
                    sb.Append(" FOR ");
                    // The secondary type picks the FOR keyword: XmlPath gives PATH, XmlValue gives
                    // VALUE, XmlProperty gives PROPERTY. Any other value throws, so a new
                    // secondary kind must be added here before it can be scripted.
                    switch (index.XmlType)
                    {
                        case XmlIndexType.XmlPath:
                            sb.Append("PATH");
                            break;
                        case XmlIndexType.XmlValue:
                            sb.Append("VALUE");
                            break;
                        case XmlIndexType.XmlProperty:
                            sb.Append("PROPERTY");
                            break;
                        default:
                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Unknown information.
                    }
                }
                // The WITH list always carries PAD_INDEX, STATISTICS_NORECOMPUTE, ALLOW_ROW_LOCKS
                // and ALLOW_PAGE_LOCKS with explicit ON or OFF, plus FILLFACTOR when one is
                // stored. Every option ends with a comma except ALLOW_PAGE_LOCKS, which closes the
                // parenthesis, so it has to stay last.
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                sb.Append("WITH (");
                sb.Append(noServiceSymbols ? "" : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.Padded) != IndexStatusFlag.None) // Size of the intermediate (i.e. not leaf level) pages equal FILLFACTOR
                    sb.Append("PAD_INDEX=ON,");
                else
                    sb.Append("PAD_INDEX=OFF,");
                // FILLFACTOR is written only for values 1 to 100; 0 means no stored fill factor
                // and is left out. With the Padded flag and FillFactor 80 the list starts
                // PAD_INDEX=ON, then FILLFACTOR=80,.
                if (index.FillFactor > 0 && index.FillFactor <= 100)
                {
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("FILLFACTOR=" + index.FillFactor + ",");
                }
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.NoRecompute) != IndexStatusFlag.None) // Automatical update statistics is desabled
                    sb.Append("STATISTICS_NORECOMPUTE=ON,");
                else
                    sb.Append("STATISTICS_NORECOMPUTE=OFF,");
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                // The row and page lock flags are negative (NoRowLock, NoPageLock), so an absent
                // flag means locking is allowed and is written as ON, and a set flag as OFF.
                if ((index.Status & IndexStatusFlag.NoRowLock) == IndexStatusFlag.None) // Row level lock is on
                    sb.Append("ALLOW_ROW_LOCKS=ON,");
                else
                    sb.Append("ALLOW_ROW_LOCKS=OFF,");
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.NoPageLock) == IndexStatusFlag.None) // Page level lock is on
                    sb.Append("ALLOW_PAGE_LOCKS=ON)");
                else
                    sb.Append("ALLOW_PAGE_LOCKS=OFF)");
            }
            else if ((index.Status & IndexStatusFlag.Statistics) != IndexStatusFlag.None)
            {
                // Statistics
                string columnNames = string.Empty;
                // Statistics columns are listed without ASC or DESC because CREATE STATISTICS
                // takes no sort order. Names are joined with ", ", so columns a and b give ([a],
                // [b]).
                foreach (var column in index.Columns)
                {
                    if (columnNames != string.Empty)
                        columnNames += ", ";
                    columnNames += GetBracketName(column.Name);
                }
                if (columnNames == string.Empty)
                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Wrong data

                // The statistics name is bracketed like any other identifier; the ON clause and
                // column list follow the same layout as for an index.
                sb.Append("CREATE STATISTICS " + GetBracketName(index.Name));
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                sb.Append("ON " + GetBracketName(table));
                sb.Append(" (" + columnNames + ")");
                // NORECOMPUTE is the only option carried over for statistics; without that flag
                // the statement ends right after the column list.
                if ((index.Status & IndexStatusFlag.NoRecompute) != IndexStatusFlag.None) // Automatical update statistics is desabled
                {
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("WITH NORECOMPUTE");
                }
            }
            else
            {
                // Непервичный индекс
                string columnNames = string.Empty;
                string include = string.Empty;
                // Each index column goes either to the key list or to the INCLUDE list. When
                // ServerVersion is 8 or lower every column is a key column; above that, a column
                // flagged IncludedIntoNonClusteredIndex goes to INCLUDE. Key columns get ASC or
                // DESC from the Descending flag, so key a (descending), key b and included c give
                // ([a] DESC, [b] ASC) and INCLUDE ([c]).
                foreach (var column in index.Columns)
                {
                    if (reader.ServerVersion <= 8 || (column.KeyStatus & ColumnKeyFlag.IncludedIntoNonClusteredIndex) == ColumnKeyFlag.None)
                    {
                        if (columnNames != string.Empty)
                            columnNames += ", ";
                        columnNames += GetBracketName(column.Name);
                        // Вначале идет имя, потом DESC, если необходимо
                        if ((column.KeyStatus & ColumnKeyFlag.Descending) != ColumnKeyFlag.None)
                            columnNames += " DESC";
                        else
                            columnNames += " ASC";
                    }
                    else
                    {
                        // Included columns are joined with a bare comma and carry no sort
                        // direction, because INCLUDE does not accept one.
                        if (include != string.Empty)
                            include += ',';
                        // Если захочется добавить сортировку (DESC), то имена этих колонок можно будет добавить к columnNames
                        include += GetBracketName(column.Name);
                    }
                }
                // An index whose columns are all included columns has no key and cannot be
                // written, so it is rejected here.
                if (columnNames == string.Empty)
                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Wrong data

                sb.Append("CREATE ");
                // UNIQUE comes from the Unique status flag and is written before the clustering
                // keyword, matching the CREATE UNIQUE CLUSTERED INDEX word order.
                if ((index.Status & IndexStatusFlag.Unique) != IndexStatusFlag.None)
                    sb.Append("UNIQUE ");
                // Index ID 0 or 1 is written as CLUSTERED and any higher ID as NONCLUSTERED; this
                // branch takes the choice from the index ID, not from the Clustered flag.
                if (index.IndexID <= 1)
                    sb.Append("CLUSTERED ");
                else
                    sb.Append("NONCLUSTERED ");
                sb.Append("INDEX " + GetBracketName(index.Name));
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                sb.Append("ON " + GetBracketName(table));
                sb.Append(" (" + columnNames + ")");
                // The INCLUDE clause is written only when at least one included column was found,
                // which can only happen above version 8.
                if (include != string.Empty)
                {
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("INCLUDE (" + include + ")");
                }
                // Two option syntaxes are used: version 8 or lower gets a bare WITH list naming
                // only the options that are on, higher versions get the parenthesized name=ON/OFF
                // list.
                if (reader.ServerVersion <= 8)
                {
                    // option collects the switched-on options, comma-joined as they are added.
                    // Padded, FillFactor 90 and IgnoreDupKey give WITH PAD_INDEX, FILLFACTOR=90,
                    // IGNORE_DUP_KEY; with none set, no WITH clause is written at all.
                    string option = string.Empty;
                    if ((index.Status & IndexStatusFlag.Padded) != IndexStatusFlag.None) // Size of the intermediate (i.e. not leaf level) pages equal FILLFACTOR
                        option += (option == "" ? "" : ", ") + "PAD_INDEX";
                    if (index.FillFactor > 0 && index.FillFactor <= 100)
                        option += (option == "" ? "" : ", ") + "FILLFACTOR=" + index.FillFactor;
                    if ((index.Status & IndexStatusFlag.IgnoreDupKey) != IndexStatusFlag.None)
                        option += (option == "" ? "" : ", ") + "IGNORE_DUP_KEY";
                    if ((index.Status & IndexStatusFlag.NoRecompute) != IndexStatusFlag.None) // Automatical update statistics is desabled
                        option += (option == "" ? "" : ", ") + "STATISTICS_NORECOMPUTE";
                    if (option != string.Empty)
                    {
                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                        sb.Append("WITH " + option);
                    }
                }
                else
                {
                    // This is the same fixed-order list as in the XML branch plus IGNORE_DUP_KEY.
                    // ALLOW_PAGE_LOCKS stays last because it carries the closing parenthesis.
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("WITH (");
                    sb.Append(noServiceSymbols ? "" : Environment.NewLine);
                    if ((index.Status & IndexStatusFlag.Padded) != IndexStatusFlag.None) // Size of the intermediate (i.e. not leaf level) pages equal FILLFACTOR
                        sb.Append("PAD_INDEX=ON,");
                    else
                        sb.Append("PAD_INDEX=OFF,");
                    if (index.FillFactor > 0 && index.FillFactor <= 100)
                    {
                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                        sb.Append("FILLFACTOR=" + index.FillFactor + ",");
                    }
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    if ((index.Status & IndexStatusFlag.IgnoreDupKey) != IndexStatusFlag.None) // Ignore duplicate
                        sb.Append("IGNORE_DUP_KEY=ON,");
                    else
                        sb.Append("IGNORE_DUP_KEY=OFF,");
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    if ((index.Status & IndexStatusFlag.NoRecompute) != IndexStatusFlag.None) // Automatical update statistics is desabled
                        sb.Append("STATISTICS_NORECOMPUTE=ON,");
                    else
                        sb.Append("STATISTICS_NORECOMPUTE=OFF,");
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    if ((index.Status & IndexStatusFlag.NoRowLock) == IndexStatusFlag.None) // Row level lock is on
                        sb.Append("ALLOW_ROW_LOCKS=ON,");
                    else
                        sb.Append("ALLOW_ROW_LOCKS=OFF,");
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    if ((index.Status & IndexStatusFlag.NoPageLock) == IndexStatusFlag.None) // Page level lock is on
                        sb.Append("ALLOW_PAGE_LOCKS=ON)");
                    else
                        sb.Append("ALLOW_PAGE_LOCKS=OFF)");
                }
            }
            // Every shape ends with exactly one line break, so callers can append the result
            // directly after other statements.
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Сгенерить SQL создания внешнего ключа
        /// </summary>
        /// <param name="reader">Объект чтения лога</param>
        /// <param name="lsn">LSN записи журнала</param>
        /// <param name="key">Внешний ключ</param>
        /// <param name="noServiceSymbols">Не использовать служебные символы в скрипте</param>
        /// <returns>Скрипт</returns>
        public static string GetCreateForeignKeySQL(LogReaderSQL reader, LogLSN lsn, ForeignKeyInfo key, bool noServiceSymbols)
        {
            var sb = new StringBuilder();

            // ALTER TABLE <detail table> ADD CONSTRAINT <constraint name> FOREIGN KEY (<detail columns>) REFERENCES <master table> (<master columns>) [ON DELETE <action>] [ON UPDATE <action>] [NOT FOR REPLICATION]
            sb.Append("ALTER TABLE " + GetBracketName(key.DetailTable));
            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
            sb.Append("ADD CONSTRAINT " + GetBracketName(key.Name));
            // The detail and master column lists are joined in array order, so the first detail
            // column pairs with the first master column and so on; reordering either array would
            // pair the wrong columns. Two columns give ([a], [b]).
            string details = string.Empty;
            foreach (var column in key.DetailColumns)
            {
                if (details != string.Empty)
                    details += ", ";
                details += GetBracketName(column.Name);
            }
            string masters = string.Empty;
            foreach (var column in key.MasterColumns)
            {
                if (masters != string.Empty)
                    masters += ", ";
                masters += GetBracketName(column.Name);
            }
            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
            // FOREIGN KEY and REFERENCES each start a new line unless compact mode is on, in which
            // case the whole statement stays on one line.
            sb.Append("FOREIGN KEY (" + details + ")");
            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
            sb.Append("REFERENCES " + GetBracketName(key.MasterTable) + " (" + masters + ")");
            // Only CASCADE, SET NULL and SET DEFAULT are written; any other action matches no case
            // and writes nothing, which leaves the server default of NO ACTION in effect.
            switch (key.DeleteAction)
            {
                case ForeignKeyInfo.ActionType.CASCADE:
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("ON DELETE CASCADE");
                    break;
                case ForeignKeyInfo.ActionType.SET_NULL:
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("ON DELETE SET NULL");
                    break;
                case ForeignKeyInfo.ActionType.SET_DEFAULT:
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("ON DELETE SET DEFAULT");
                    break;
            }
            // Update actions follow the same mapping and come after the delete action, the order
            // ALTER TABLE expects.
            switch (key.UpdateAction)
            {
                case ForeignKeyInfo.ActionType.CASCADE:
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("ON UPDATE CASCADE");
                    break;
                case ForeignKeyInfo.ActionType.SET_NULL:
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("ON UPDATE SET NULL");
                    break;
                case ForeignKeyInfo.ActionType.SET_DEFAULT:
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("ON UPDATE SET DEFAULT");
                    break;
            }
            // NOT FOR REPLICATION is appended last, after both action clauses.
            if (key.IsNotForReplication)
            {
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                sb.Append("NOT FOR REPLICATION");
            }
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Сгенерить SQL создания первичного ключа
        /// </summary>
        /// <param name="reader">Объект чтения лога</param>
        /// <param name="lsn">LSN записи журнала</param>
        /// <param name="table">Таблица - владелец ограничения</param>
        /// <param name="index">Индекс, представляющий ограничение</param>
        /// <param name="noServiceSymbols">Не использовать служебные символы в скрипте</param>
        /// <returns>Скрипт</returns>
        public static string GetCreateUniqueConstraintSQL(LogReaderSQL reader, LogLSN lsn, ObjectInfo table, IndexInfo index, bool noServiceSymbols)
        {
            // The same validation as GetCreateIndexSQL: a missing table or index, or one without
            // columns, stops generation before any text is built.
            if (table == null || table.Columns == null || table.Columns.Length == 0)
                throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data.
            if (index == null || index.Columns == null || index.Columns.Length == 0)
                throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data.

            var sb = new StringBuilder();
            // Получить имена колонок
            string columnNames = string.Empty;
            // Every column here is a key column with an explicit ASC or DESC from its Descending
            // flag; a constraint has no INCLUDE list, so the included-column flag is not
            // consulted.
            foreach (var column in index.Columns)
            {
                if (columnNames != string.Empty)
                    columnNames += ", ";
                columnNames += GetBracketName(column.Name);
                // Вначале идет имя, потом DESC, если необходимо
                if ((column.KeyStatus & ColumnKeyFlag.Descending) != ColumnKeyFlag.None)
                    columnNames += " DESC";
                else
                    columnNames += " ASC";
            }
            if (columnNames == string.Empty)
                throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Wrong data

            // ALTER TABLE <table> ADD CONSTRAINT <constraint name> PRIMARY KEY|UNIQUE CLUSTERED | NONCLUSTERED (<columns>) [WITH ...]
            sb.Append("ALTER TABLE " + GetBracketName(table));
            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
            // The constraint keeps the index's name, so the recreated constraint and its backing
            // index carry the name recorded in the log.
            sb.Append("ADD CONSTRAINT " + GetBracketName(index.Name));
            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
            // PrimaryKey is tested before UniqueKey, so an index carrying both flags becomes a
            // PRIMARY KEY. An index with neither flag is not a constraint and is rejected.
            if ((index.Status & IndexStatusFlag.PrimaryKey) != IndexStatusFlag.None)
                sb.Append("PRIMARY KEY");
            else if ((index.Status & IndexStatusFlag.UniqueKey) != IndexStatusFlag.None)
                sb.Append("UNIQUE");
            else
                throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Wrong data
            // Clustering here comes from the Clustered status flag, not from the index ID as in
            // GetCreateIndexSQL.
            if ((index.Status & IndexStatusFlag.Clustered) != IndexStatusFlag.None)
                sb.Append(" CLUSTERED");
            else
                sb.Append(" NONCLUSTERED");
            sb.Append(" (" + columnNames + ")");
            // For version 8 or lower only a fill factor of 1 to 100 is kept, written as WITH
            // FILLFACTOR=n on the same line; no other option is written in this form.
            if (reader.ServerVersion <= 8)
            {
                if (index.FillFactor > 0 && index.FillFactor <= 100)
                    sb.Append(" WITH FILLFACTOR=" + index.FillFactor);
            }
            else
            {
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                sb.Append("WITH (");
                sb.Append(noServiceSymbols ? "" : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.Padded) != IndexStatusFlag.None) // Size of the intermediate (i.e. not leaf level) pages equal FILLFACTOR
                    sb.Append("PAD_INDEX=ON,");
                else
                    sb.Append("PAD_INDEX=OFF,");
                // In this list FILLFACTOR appears whenever FillFactor is greater than 0, placed
                // after PAD_INDEX.
                if (index.FillFactor > 0)
                {
                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                    sb.Append("FILLFACTOR=" + index.FillFactor + ",");
                }
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.IgnoreDupKey) != IndexStatusFlag.None) // Ignore duplicate
                    sb.Append("IGNORE_DUP_KEY=ON,");
                else
                    sb.Append("IGNORE_DUP_KEY=OFF,");
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.NoRecompute) != IndexStatusFlag.None) // Automatical update statistics is desabled
                    sb.Append("STATISTICS_NORECOMPUTE=ON,");
                else
                    sb.Append("STATISTICS_NORECOMPUTE=OFF,");
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                if ((index.Status & IndexStatusFlag.NoRowLock) == IndexStatusFlag.None) // Row level lock is on
                    sb.Append("ALLOW_ROW_LOCKS=ON,");
                else
                    sb.Append("ALLOW_ROW_LOCKS=OFF,");
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                // ALLOW_PAGE_LOCKS closes the parenthesis opened by "WITH (", so it must remain
                // the final option.
                if ((index.Status & IndexStatusFlag.NoPageLock) == IndexStatusFlag.None) // Page level lock is on
                    sb.Append("ALLOW_PAGE_LOCKS=ON)");
                else
                    sb.Append("ALLOW_PAGE_LOCKS=OFF)");
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();

        }

        /// <summary>
        /// Сгенерить SQL создания типа данных пользователя
        /// </summary>
        /// <param name="reader">Объект чтения лога</param>
        /// <param name="lsn">LSN записи журнала</param>
        /// <param name="type">Тип данных пользователя</param>
        /// <param name="noServiceSymbols">Не использовать служебные символы в скрипте</param>
        /// <returns>Скрипт</returns>
        public static string GetCreateUddtSQL(LogReaderSQL reader, LogLSN lsn, TypeInfo type, bool noServiceSymbols)
        {
            // Version 8 or lower registers the type with the sp_addtype procedure and string
            // arguments; higher versions use CREATE TYPE ... FROM. A CLR type takes a separate
            // path that returns its text inside a block comment.
            var sb = new StringBuilder();
            if (reader.ServerVersion <= 8)
            {
                sb.Append("EXEC sp_addtype");
                // sp_addtype arguments are N'...' literals, so names go through escapeQuotes
                // rather than GetBracketName: a type named it's becomes N'it''s'. The base type
                // text comes from ColumnInfo.GetTypeName with the length, precision and scale.
                sb.Append(" N'" + escapeQuotes(type.Name) + "'");
                sb.Append(", N'" + ColumnInfo.GetTypeName(type.XType, type.Length, type.Precision, type.Scale) + "'");
                if (type.Nullable)
                    sb.Append(", N'NULL'");
                else
                    sb.Append(", N'NOT NULL'");
                // The owner argument is added only when the owner is non-empty; with an empty
                // owner the call has three arguments.
                if (type.Owner != string.Empty)
                    sb.Append(", N'" + escapeQuotes(type.Owner) + "'");
            }
            else
            {
                // The type name is schema-qualified when an owner is present, so owner dbo and
                // name Phone give [dbo].[Phone].
                sb.Append("CREATE TYPE " + GetBracketName(type.Owner, type.Name));
                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                if (type.XType == ColumnType.UddtCLR)
                {
                    sb.Append("EXTERNAL NAME ");
                    // Ассембли
                    var assembly = reader.SysTables.GetObjectValue(lsn, 36, type.ID, 0, 0);
                    if (assembly != null)
                        sb.Append("<assembly>." + GetBracketName(assembly.ToString()));
                    // Скрипт получиться неправильный!
                    // Ассембли и класс надо указывать правильно!!!
                    // Неизвестно как получить путь ассембли без его подключения!
                    // Неизвестно как получить класс и его полный путь! Упаковка-то совершенно в двоичном виде!
                    // Нужен достаточно глубокий анализ в PE32 файле схемы.
                    return "/*" + Environment.NewLine +
                           Settings.GetString("Error_NotAllDataReconstructed") + Environment.NewLine +
                           sb.ToString() + Environment.NewLine +
                           "*/" + Environment.NewLine;
                }
                // The base type and nullability follow FROM, giving for example FROM varchar(20)
                // NOT NULL; the exact type text is whatever ColumnInfo.GetTypeName returns.
                sb.Append("FROM " + ColumnInfo.GetTypeName(type.XType, type.Length, type.Precision, type.Scale));
                if (type.Nullable)
                    sb.Append(" NULL");
                else
                    sb.Append(" NOT NULL");
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Создание скрипта воспроизведения действия в соответствии с записью журнала
        /// </summary>
        /// <param name="record">Запись журнала</param>
        /// <returns>Скрипт</returns>
        public static string GetRedoSQL(LogRecord record)
        {
            try
            {
                // A null record yields an empty string rather than an exception, so callers may
                // pass records without checking them.
                if (record == null)
                    return string.Empty;
                ObjectInfo info = null;
                lock (record.Reader) // Так как GetObjectInfo может вызывать функции чтения лога, а это не потокобезопасный метод
                {
                    // Only DML records need decoded row values. For DDL records info stays null,
                    // which the three-argument overload accepts because it checks infoDML only
                    // when the record is DML.
                    if (record.IsDML)
                    {
                        // A DML record whose object cannot be resolved produces an empty script,
                        // not an error.
                        info = record.GetObjectInfo(false);
                        if (info == null)
                            return string.Empty;
                        record.Reader.ParseRecordData(ref record, ref info); // Декодирование бинарных данных
                        // ParseRecordData fills info (passed by ref) with the record's old and new
                        // column values. If any part could not be rebuilt, the record is refused
                        // instead of producing a statement with missing values.
                        if (!info.Reconstructed)
                            throw new Exception(Settings.GetString("Error_NotAllDataReconstructed"));
                    }
                }

                // Генерить скрипт
                return GetRedoSQL(record, info, noServiceSymbols: false);
            }
            catch (NullReferenceException ex)
            {
                // Only NullReferenceException is translated, into the generic
                // cannot-generate-script error with the original as inner exception. Every other
                // exception, including the localized ones thrown inside, passes through unchanged,
                // so a null met deep in the metadata, such as an absent DDLInfo part, surfaces as
                // this error.
                throw new Exception(Settings.GetString("Error_CannotGenerateScript"), ex);
            }
        }
                
        /// <summary>
        /// Сгенерить скрипт, воспроизводящий действие, которое записано в записи лога
        /// </summary>
        /// <param name="record">Запись лога</param>
        /// <param name="infoDML">Определитель объекта, которых хранит данные (для шаблона генерации DML).
        /// Если шаблон не нужен, должен содержать вызов функции "parseRecordData"</param>
        /// <param name="noServiceSymbols">Не использовать служебные символы в скрипте</param>
        /// <returns>Скрипт отмены действия</returns>
        public static string GetRedoSQL(LogRecord record, ObjectInfo infoDML, bool noServiceSymbols)
        {
            // This overload expects infoDML to be decoded already, as the one-argument version
            // does through ParseRecordData. noServiceSymbols true joins each statement's clauses
            // with spaces and ends it with a single line break; false puts each clause on its own
            // line.
            try
            {
                if (record == null)
                    return string.Empty;
                // The lock is held for the whole build because primary key and metadata lookups
                // and the blob reads in getSqlString go through the same reader. Monitor locks are
                // re-entrant, so the same thread may already hold it.
                lock (record.Reader)
                {
                    if (record.IsDML)
                    {
                        // A DML record without object info gives an empty script.
                        if (infoDML == null)
                            return string.Empty;
                    }

                    var sb = new StringBuilder();
                    // A record is handled as DML, DDL, or both by two independent checks; a record
                    // that is neither returns an empty string.
                    if (record.IsDML)
                    {
                        // Колонки в таблице только записи
                        ObjectInfo info = infoDML;
                        // Сбор ключевых колонок
                        IndexInfo pkInfo = record.Reader.SysTables.GetPrimaryKeyInfo(record.CurrentLSN, info.ID);
                        // SetIndex applies the primary key read at the record's own LSN to the
                        // column set, and from here on the code treats KeyId greater than 0 as key
                        // membership.
                        info.SetIndex(pkInfo);

                        // Колонки с данными и ключами
                        int countKey = 0;
                        int countData = 0;
                        int countDataOld = 0; // Сбор колонок с данными "раньше"
                        int countDataNew = 0; // Сбор колонок с данными "позже"
                        // Counts over non-ignored columns: countKey for key columns, countData for
                        // the rest, and countDataOld and countDataNew for non-key columns whose
                        // old or new value is present (not DBEmpty). These totals decide where
                        // separators stop: with two key columns the first condition gets " AND"
                        // and the second does not.
                        foreach (var column in info.Columns)
                            if (!column.IsDmlIgnored)
                                if (column.KeyId > 0)
                                    countKey++;
                                else
                                {
                                    countData++;
                                    if (column.OldValue != DBEmpty.Value)
                                        countDataOld++;
                                    if (column.NewValue != DBEmpty.Value)
                                        countDataNew++;
                                }

                        // Сгенерировать скрипт
                        switch (record.Operation)
                        {
                            // A modified row is replayed as an UPDATE that sets the new values and
                            // locates the row by its old values.
                            case LogOperation.LOP_MODIFY_ROW:
                            case LogOperation.LOP_MODIFY_COLUMNS:
                                // UPDATE <таблица> SET [column]=<новое значение>,... WHERE [column] <= <старое значение> AND...
                                sb.Append("UPDATE " + GetBracketName(info.Owner, info.Name));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("SET");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                // SET lists non-key, non-identity, non-ignored columns whose new
                                // value is present; identity columns cannot be updated in SQL
                                // Server. The first loop counts them so the second can put a comma
                                // after all but the last: three such columns give a = x, b = y, c
                                // = z.
                                int countDataIgnoredByValue = 0;
                                foreach (var column in info.Columns)
                                    if (column.KeyId == 0 && column.NewValue != DBEmpty.Value && 
                                        column.NewValue != DBEmpty.Value && !column.IsIdentity && !column.IsDmlIgnored)
                                        countDataIgnoredByValue++;
                                int countData2 = 0;
                                foreach (var column in info.Columns)
                                    if (column.KeyId == 0 && column.NewValue != DBEmpty.Value && 
                                        column.NewValue != DBEmpty.Value && !column.IsIdentity && !column.IsDmlIgnored)
                                    {
                                        countData2++;
                                        sb.Append(" " + GetBracketName(column.Name) + " = ");
                                        sb.Append(getSqlString(record, column.NewValue));
                                        if (countData2 < countDataIgnoredByValue)
                                            sb.Append(",");
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    }
                                sb.Append("WHERE");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                // With a primary key the row is located by the key columns' old
                                // values only. Without one, every non-ignored column with an old
                                // value is matched, which can match several identical rows.
                                if (countKey > 0)
                                {
                                    int count = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (column.KeyId > 0 && !column.IsDmlIgnored)
                                        {
                                            count++;
                                            // getColumnNameWithConversion wraps spatial and
                                            // hierarchyid CLR columns in CONVERT so they can be
                                            // compared, and getWhereCondition picks is, like or =
                                            // to suit a NULL or a large-text value.
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.OldValue));
                                            sb.Append(getSqlString(record, column.OldValue));
                                            if (count < countKey)
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                else
                                {
                                    int count = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (column.OldValue != DBEmpty.Value && !column.IsDmlIgnored)
                                        {
                                            count++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.OldValue));
                                            sb.Append(getSqlString(record, column.OldValue));
                                            // In this branch countKey is 0, so every listed column
                                            // is a non-key column with an old value, and the last
                                            // of them is number countDataOld, which gets no AND.
                                            if (count < countDataOld)
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                // In compact mode the clauses were joined by spaces, so one line
                                // break ends the statement; in normal mode every clause already
                                // ended with a break.
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);
                                break;

                            // A deleted row is replayed as DELETE, located by its old values,
                            // using the key columns when the table has a key.
                            case LogOperation.LOP_DELETE_ROWS:
                                // DELETE FROM <Таблица> WHERE [column] <= <старое значение> AND...
                                sb.Append("DELETE FROM " + GetBracketName(info.Owner, info.Name));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("WHERE");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                if (countKey > 0)
                                {
                                    int count = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (column.KeyId > 0 && !column.IsDmlIgnored)
                                        {
                                            count++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.OldValue));
                                            sb.Append(getSqlString(record, column.OldValue));
                                            if (count < countKey)
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                else
                                {
                                    // Without a key every non-ignored column is matched, including
                                    // any whose old value is missing. countKey is 0 here, so
                                    // countKey + countData is the number of conditions and the
                                    // last one gets no AND.
                                    int count = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (!column.IsDmlIgnored)
                                        {
                                            count++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.OldValue));
                                            sb.Append(getSqlString(record, column.OldValue));
                                            if (count < (countKey + countData))
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);
                                break;

                            // An inserted row is replayed as an INSERT of its new values. When the
                            // table has an identity column, IDENTITY_INSERT is switched on around
                            // the statement, because SQL Server rejects explicit identity values
                            // otherwise; the OFF afterwards matters because only one table per
                            // session can have it on.
                            case LogOperation.LOP_INSERT_ROWS:
                                // INSERT INTO <таблица>([column]...) VALUES (<новое значение>...)
                                if (info.HasIdentity)
                                {
                                    sb.Append("SET IDENTITY_INSERT " + GetBracketName(info.Owner, info.Name) + " ON");
                                    sb.Append(Environment.NewLine);
                                }
                                sb.Append("INSERT INTO " + GetBracketName(info.Owner, info.Name) + " (");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                // The column list and the VALUES list walk the same non-ignored
                                // columns in the same order, so the i-th name pairs with the i-th
                                // value. Both close with ")" at column number countKey +
                                // countData, the total of non-ignored columns.
                                int count2 = 0;
                                foreach (ColumnInfo column in info.Columns)
                                    if (!column.IsDmlIgnored)
                                    {
                                        count2++;
                                        sb.Append(" " + GetBracketName(column.Name));
                                        if (count2 < (countKey + countData))
                                            sb.Append(",");
                                        else
                                            sb.Append(")");
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    }
                                sb.Append("VALUES (");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                count2 = 0;
                                foreach (ColumnInfo column in info.Columns)
                                    if (!column.IsDmlIgnored)
                                    {
                                        count2++;
                                        sb.Append(" ");
                                        // Values go through getSqlString, which also reads a
                                        // blob's content through the reader when the value is a
                                        // BlobPointer.
                                        sb.Append(getSqlString(record, column.NewValue));
                                        if (count2 < (countKey + countData))
                                            sb.Append(",");
                                        else
                                            sb.Append(")");
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);

                                if (info.HasIdentity)
                                {
                                    sb.Append("SET IDENTITY_INSERT " + GetBracketName(info.Owner, info.Name) + " OFF");
                                    sb.Append(Environment.NewLine);
                                }
                                break;
                        }
                    }

                    // DDL replay switches on the command type. Each case throws the generic error
                    // when its metadata is missing, and a type with no case ends at the default
                    // with the not-supported error.
                    if (record.IsDDL)
                    {

                        switch (record.CommandType)
                        {
                            case LogCommandType.TableCreate: // Создание таблицы
                                // A table definition without columns is treated as inaccurate
                                // metadata. Columns are written in full form at EndLsn, the state
                                // after the DDL, so identity, collation and nullability are
                                // included; unlike GetCreateTableSQL this loop follows compact
                                // mode and keeps computed columns.
                                if (record.DDLInfo.NewObjectInfo.Columns.Length == 0)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Информация об объекте неточная
                                
                                sb.Append("CREATE TABLE " + GetBracketName(record.DDLInfo.NewObjectInfo) + " (");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                for (int i = 0; i < record.DDLInfo.NewObjectInfo.Columns.Length; i++)
                                {
                                    var column = record.DDLInfo.NewObjectInfo.Columns[i];
                                    sb.Append(" " + GetBracketName(column.Name) + " ");
                                    if (column.IsComputed)
                                        sb.Append("as ");
                                    sb.Append(GetColumnDefinition(record.Reader, record.DDLInfo.EndLsn, record.DDLInfo.NewObjectInfo.ID, column, true));
                                    if (i < record.DDLInfo.NewObjectInfo.Columns.Length - 1)
                                        sb.Append(",");
                                    else
                                        sb.Append(")");
                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TableDrop: // Удаление таблицы
                                sb.Append("DROP TABLE " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TableTruncate: // Очистка таблицы
                                sb.Append("TRUNCATE TABLE " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ViewCreate: // VIEW
                            case LogCommandType.ProcCreate:
                            case LogCommandType.FuncCreate: // Создание объекта
                            case LogCommandType.TriggerCreate:
                            case LogCommandType.RuleCreate:
                                // Views, procedures, functions, triggers and rules are replayed
                                // from their stored source text in NewComment; an empty text means
                                // the source was not recovered.
                                string stmt = record.DDLInfo.NewComment;
                                if (stmt == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // An extended procedure has no source to run, so it is registered
                                // again with sp_addextendedproc in master, under dbo for version 8
                                // or lower and sys otherwise. Its name and the stored text are
                                // passed as escaped N'' literals.
                                if (record.DDLInfo.NewObjectInfo.Type == ObjectType.ExtendedProcedure)
                                {
                                    sb.Append("EXEC master." + (record.Reader.ServerVersion <= 8 ? "dbo" : "sys") + 
                                        ".sp_addextendedproc N'" + escapeQuotes(record.DDLInfo.NewObjectInfo.Name) + "', N'" + escapeQuotes(stmt) + "'");
                                }
                                else
                                    sb.Append(stmt);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.CheckConstraintCreate: // Check constraint creation
                                // The stored check expression is appended after CHECK as it is.
                                // NOT FOR REPLICATION is placed between CHECK and the expression,
                                // where SQL Server's syntax expects it.
                                string sql = record.DDLInfo.NewComment;
                                if (sql == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Нет необходимых данных
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("ADD CONSTRAINT " + GetBracketName(record.DDLInfo.NewObjectInfo.Name) + " CHECK");
                                if (record.DDLInfo.NewObjectInfo.IsNotForReplication)
                                    sb.Append(" NOT FOR REPLICATION");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append(sql);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.DefaultConstraintCreate: // Default constraint creation
                                string sql2 = record.DDLInfo.NewComment;
                                if (sql2 == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                if (record.DDLInfo.ParentInfo == null || record.DDLInfo.ParentInfo.Columns == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // The default constraint text does not name its column, so the
                                // parent table's columns are searched for one whose DefaultId
                                // equals the constraint's object ID. Only the first match is used,
                                // and no match is an error.
                                bool found = false;
                                foreach (ColumnInfo column in record.DDLInfo.ParentInfo.Columns)
                                    if (column.DefaultId == record.DDLInfo.NewObjectInfo.ID)
                                    {
                                        sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        sb.Append("ADD CONSTRAINT " + GetBracketName(record.DDLInfo.NewObjectInfo.Name));
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        sb.Append("DEFAULT " + sql2 + " FOR " + GetBracketName(column.Name));
                                        sb.Append(Environment.NewLine);
                                        found = true;
                                        break;
                                    }
                                if (!found)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Нет необходимых данных
                                break;

                            case LogCommandType.DefaultCreate: // Default object creation
                                // A standalone default object is replayed from its stored CREATE
                                // DEFAULT text alone.
                                string sql3 = record.DDLInfo.NewComment;
                                if (sql3 == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append(sql3);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.PrimaryKeyCreate: // Primary key constraint creation
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // The primary key is read again from the system tables at EndLsn
                                // instead of being taken from DDLInfo.IndexInfo, and is then
                                // rendered by GetCreateUniqueConstraintSQL.
                                IndexInfo pkInfo = record.Reader.SysTables.GetPrimaryKeyInfo(record.DDLInfo.EndLsn, record.DDLInfo.ParentInfo.ID);
                                if (pkInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append(GetCreateUniqueConstraintSQL(record.Reader, record.DDLInfo.EndLsn, record.DDLInfo.ParentInfo, pkInfo, noServiceSymbols));
                                break;

                            case LogCommandType.StatisticsCreate: // Statistics creation
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // Statistics go through GetCreateIndexSQL, which takes its
                                // statistics branch when the index's Statistics flag is set.
                                sb.Append(GetCreateIndexSQL(
                                    record.Reader, 
                                    record.DDLInfo.EndLsn, 
                                    record.DDLInfo.ParentInfo, 
                                    record.DDLInfo.IndexInfo, 
                                    noServiceSymbols));
                                break;

                            case LogCommandType.StatisticsDrop:
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // DROP STATISTICS uses the table.statistics form, for example
                                // [dbo].[t].[st_a].
                                sb.Append("DROP STATISTICS ");
                                sb.Append(GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append("." + GetBracketName(record.DDLInfo.IndexInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ForeignKeyCreate: // Foreign key constraint creation
                                // Only a ForeignKeyInfo carries the detail and master column
                                // lists, so any other object type for this command is refused.
                                if (record.DDLInfo.NewObjectInfo is ForeignKeyInfo)
                                    sb.Append(GetCreateForeignKeySQL(record.Reader, record.DDLInfo.EndLsn, record.DDLInfo.NewObjectInfo as ForeignKeyInfo, noServiceSymbols));
                                else
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript"));
                                break;

                            case LogCommandType.IndexCreate: // Unique constraint or index creation
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // An index flagged UniqueKey was created as a UNIQUE constraint
                                // and is replayed as ALTER TABLE ADD CONSTRAINT; every other index
                                // becomes CREATE INDEX.
                                if ((record.DDLInfo.IndexInfo.Status & IndexStatusFlag.UniqueKey) == IndexStatusFlag.None)
                                    sb.Append(GetCreateIndexSQL(
                                        record.Reader, 
                                        record.DDLInfo.EndLsn, 
                                        record.DDLInfo.ParentInfo, 
                                        record.DDLInfo.IndexInfo, 
                                        noServiceSymbols));
                                else
                                    sb.Append(GetCreateUniqueConstraintSQL(
                                        record.Reader, 
                                        record.DDLInfo.EndLsn, 
                                        record.DDLInfo.ParentInfo, 
                                        record.DDLInfo.IndexInfo, 
                                        noServiceSymbols));
                                break;

                            case LogCommandType.IndexDrop:
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                IndexInfo infoIndex = record.DDLInfo.IndexInfo;
                                if (infoIndex == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // A constraint-backed index must be dropped with ALTER TABLE DROP
                                // CONSTRAINT. A plain index uses DROP INDEX table.index for
                                // version 8 or lower, and DROP INDEX index ON table above that.
                                if ((record.DDLInfo.IndexInfo.Status & IndexStatusFlag.UniqueKey) == IndexStatusFlag.None)
                                {
                                    sb.Append("DROP INDEX ");
                                    if (record.Reader.ServerVersion <= 8)
                                    {
                                        sb.Append(GetBracketName(record.DDLInfo.ParentInfo));
                                        sb.Append("." + GetBracketName(infoIndex.Name));
                                    }
                                    else
                                    {
                                        sb.Append(GetBracketName(infoIndex.Name));
                                        sb.Append(" ON ");
                                        sb.Append(GetBracketName(record.DDLInfo.ParentInfo));
                                    }
                                }
                                else
                                {
                                    sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.IndexInfo.Name));
                                }
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TableAlter: // Table altering
                                // CrossColumns merges the old and new column sets, and the code
                                // reads a DDLCommandType in a merged column's NewValue as that
                                // column's change marker. With the order old then new, Create
                                // marks a column the change added and Drop one it removed.
                                ObjectInfo columns = ObjectInfo.CrossColumns(record.DDLInfo.OldObjectInfo, record.DDLInfo.NewObjectInfo);
                                int countType = 0; // Изменения колонок
                                ColumnInfo defaultColumn = null;
                                ColumnInfo checkColumn = null;
                                // The first pass sorts the changes. Added and dropped columns, and
                                // Alter entries whose definition changed according to TestChanged,
                                // count as type changes. An Alter that differs only in DefaultId
                                // or CheckId records that column for a bind or unbind call
                                // instead; when several do, the last one seen is kept.
                                for (int i = 0; i < columns.Columns.Length; i++)
                                {
                                    ColumnInfo column = columns.Columns[i];
                                    if (column.NewValue is DDLCommandType)
                                        switch ((DDLCommandType) column.NewValue)
                                        {
                                            case DDLCommandType.Alter:
                                            {
                                                ColumnInfo oldColumn = record.DDLInfo.OldObjectInfo.FindColumn(column.Name);
                                                ColumnInfo newColumn = record.DDLInfo.NewObjectInfo.FindColumn(column.Name);
                                                if (ColumnInfo.TestChanged(oldColumn, newColumn))
                                                    countType++;
                                                else if (oldColumn.DefaultId != newColumn.DefaultId)
                                                    defaultColumn = newColumn;
                                                else if (oldColumn.CheckId != newColumn.CheckId)
                                                    checkColumn = newColumn;
                                                break;
                                            }

                                            case DDLCommandType.Create: // Column added
                                            case DDLCommandType.Drop: // Column deleted
                                                countType++;
                                                break;
                                        }
                                }
                                // Type changes take priority: if any exist, only the ALTER TABLE
                                // statement is written, and a binding change in the same record is
                                // not scripted. n counts the emitted items so that only the first
                                // gets the DROP COLUMN, ADD or ALTER COLUMN keyword and later ones
                                // a comma.
                                if (countType > 0)
                                {
                                    sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    // Конкретные изменения
                                    int n = 0;
                                    for (int i = 0; i < columns.Columns.Length; i++)
                                    {
                                        ColumnInfo column = columns.Columns[i];
                                        if (column.NewValue is DDLCommandType)
                                            switch ((DDLCommandType) column.NewValue)
                                            {
                                                case DDLCommandType.Drop: // Column deleted
                                                    n++;
                                                    if (n == 1)
                                                        sb.Append("DROP COLUMN ");
                                                    else
                                                        sb.Append(", ");
                                                    sb.Append(GetBracketName(column.Name));
                                                    break;

                                                case DDLCommandType.Create: // Column added
                                                    n++;
                                                    if (n == 1)
                                                        sb.Append("ADD");
                                                    else
                                                        sb.Append(", ");
                                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                                    sb.Append(GetBracketName(column.Name) + " ");
                                                    if (column.IsComputed)
                                                        sb.Append("as ");
                                                    // An added column is written with its full
                                                    // definition as of EndLsn, as in CREATE TABLE.
                                                    sb.Append(GetColumnDefinition(record.Reader, record.DDLInfo.EndLsn, record.DDLInfo.NewObjectInfo.ID, column, true));
                                                    break;

                                                // Every column marked Alter is written here, each
                                                // with its full new definition at EndLsn.
                                                case DDLCommandType.Alter:
                                                    n++;
                                                    if (n == 1)
                                                        sb.Append("ALTER COLUMN ");
                                                    else
                                                        sb.Append(noServiceSymbols ? ", " : "," + Environment.NewLine);
                                                    sb.Append(GetBracketName(column.Name) + " ");
                                                    if (column.IsComputed)
                                                        sb.Append("as ");
                                                    sb.Append(GetColumnDefinition(record.Reader, record.DDLInfo.EndLsn, record.DDLInfo.NewObjectInfo.ID, column, true));
                                                    break;
                                            }
                                    }
                                }
                                else if (defaultColumn != null)
                                {
                                    // A non-zero DefaultId means the column is now bound to a
                                    // default object, whose name is looked up at CurrentLSN and
                                    // bound with sp_bindefault; zero means the binding was
                                    // removed, so sp_unbindefault is used. Names are bracketed and
                                    // then quote-escaped because they sit inside N'' literals, for
                                    // example N'[dbo].[t].[c]'.
                                    if (defaultColumn.DefaultId != 0)
                                    {
                                        var defaultInfo = record.Reader.SysTables.GetObjectInfoById(record.CurrentLSN, defaultColumn.DefaultId, true);
                                        if (defaultInfo == null)
                                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                        sb.Append("EXEC sp_bindefault N'");
                                        sb.Append(escapeQuotes(GetBracketName(defaultInfo)));
                                        sb.Append("', N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(defaultColumn.Name)));
                                        sb.Append("'");
                                    }
                                    else
                                    {
                                        sb.Append("EXEC sp_unbindefault N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(defaultColumn.Name)));
                                        sb.Append("'");
                                    }
                                }
                                else if (checkColumn != null)
                                {
                                    // Rule bindings follow the same pattern, with CheckId,
                                    // sp_bindrule and sp_unbindrule.
                                    if (checkColumn.CheckId != 0)
                                    {
                                        var checkInfo = record.Reader.SysTables.GetObjectInfoById(record.CurrentLSN, checkColumn.CheckId, true);
                                        if (checkInfo == null)
                                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                        sb.Append("EXEC sp_bindrule N'");
                                        sb.Append(escapeQuotes(GetBracketName(checkInfo)));
                                        sb.Append("', N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(checkColumn.Name)));
                                        sb.Append("'");
                                    }
                                    else
                                    {
                                        sb.Append("EXEC sp_unbindrule N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(checkColumn.Name)));
                                        sb.Append("'");
                                    }
                                }
                                // If no change was classified at all, this case writes only a line
                                // break.
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ViewAlter: // VIEW
                            case LogCommandType.ProcAlter:
                            case LogCommandType.FuncAlter: // Object alter
                            case LogCommandType.TriggerAlter:
                                string alter = record.DDLInfo.NewComment;
                                if (alter == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Empty command
                                // The stored source is a CREATE statement, and the first
                                // occurrence of "create" in any letter case is replaced by ALTER.
                                // For "Create View v AS SELECT 1" the index is 0 and the text
                                // becomes "ALTER View v AS SELECT 1". A text without the word is
                                // refused.
                                int i1 = alter.ToLower().IndexOf("create");
                                if (i1 < 0)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Wrong command
                                alter = alter.Remove(i1, "create".Length).Insert(i1, "ALTER");
                                sb.Append(alter);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.FuncDrop: // Object deletion
                                // Dropped objects need only their schema-qualified name, taken
                                // from OldObjectInfo, the state before the drop.
                                sb.Append("DROP FUNCTION " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ProcDrop: // Object deletion
                                sb.Append("DROP PROCEDURE " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TriggerDrop: // Object deletion
                                sb.Append("DROP TRIGGER " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                // Database and server DDL triggers need ON DATABASE or ON ALL
                                // SERVER in DROP TRIGGER; triggers on tables need nothing more.
                                if (record.DDLInfo.OldObjectInfo.Type == ObjectType.TriggerDatabase)
                                    sb.Append(" ON DATABASE");
                                else if (record.DDLInfo.OldObjectInfo.Type == ObjectType.TriggerServer)
                                    sb.Append(" ON ALL SERVER");
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ViewDrop: // Object deletion
                                sb.Append("DROP VIEW " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.RuleDrop: // Object deletion
                                sb.Append("DROP RULE " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.CheckConstraintDrop: // Check constraint deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // Check, default, primary key and foreign key constraints are all
                                // dropped through their parent table, which is why ParentInfo is
                                // required in each of these cases.
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.OldObjectInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.DefaultConstraintDrop: // Default constraint deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.OldObjectInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.DefaultDrop: // Default deletion
                                sb.Append("DROP DEFAULT " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.PrimaryKeyDrop: // Primary key constraint deletion
                            case LogCommandType.ForeignKeyDrop: // Foreign key constraint deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.OldObjectInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.Rename: // Rename
                                // sp_rename takes the current qualified name as a quoted literal
                                // and the new name unbracketed, because brackets in the new name
                                // would become part of it. An index is identified as table.index
                                // with the INDEX class, a user type with USERDATATYPE, and other
                                // objects use the two-argument form.
                                sb.Append("EXEC sp_rename ");
                                switch (record.DDLInfo.OldObjectInfo.Type)
                                {
                                    case ObjectType.Index:
                                        if (record.DDLInfo.ParentInfo == null)
                                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                        sb.Append("N'" + escapeQuotes(GetBracketName(record.DDLInfo.ParentInfo) + "." + GetBracketName(record.DDLInfo.OldObjectInfo.Name)) + "'");
                                        sb.Append(", N'" + escapeQuotes(record.DDLInfo.NewObjectInfo.Name) + "'");
                                        sb.Append(", N'INDEX'");
                                        break;

                                    case ObjectType.Type:
                                        sb.Append("N'" + escapeQuotes(GetBracketName(record.DDLInfo.OldObjectInfo)) + "'");
                                        sb.Append(", N'" + escapeQuotes(record.DDLInfo.NewObjectInfo.Name) + "'");
                                        sb.Append(", N'USERDATATYPE'");
                                        break;

                                    default:
                                        sb.Append("N'" + escapeQuotes(GetBracketName(record.DDLInfo.OldObjectInfo)) + "'");
                                        sb.Append(", N'" + escapeQuotes(record.DDLInfo.NewObjectInfo.Name) + "'");
                                        break;
                                }
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.UddtCreate:
                                // The user type is read again at EndLsn, so the replay uses its
                                // definition right after creation.
                                TypeInfo infoType = record.Reader.SysTables.GetTypeInfo(record.DDLInfo.EndLsn, record.DDLInfo.NewObjectInfo.ID);
                                if (infoType == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Нет необходимых данных
                                sb.Append(GetCreateUddtSQL(record.Reader, record.DDLInfo.EndLsn, infoType, noServiceSymbols));
                                break;

                            case LogCommandType.UddtDrop:
                                // Version 8 or lower drops the type with sp_droptype by plain
                                // name; higher versions use DROP TYPE with the schema-qualified
                                // name.
                                if (record.Reader.ServerVersion <= 8)
                                    sb.Append("EXEC sp_droptype N'" + escapeQuotes(record.DDLInfo.OldObjectInfo.Name) + "'");
                                else
                                    sb.Append("DROP TYPE " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            default:
                                throw new Exception(Settings.GetString("Error_ObjectNotSupported"));
                        }
                    }

                    // DML and DDL output share one builder, so a record flagged as both yields the
                    // DML part first and then the DDL part.
                    return sb.ToString();
                }
            }
            catch (NullReferenceException ex)
            {
                throw new Exception(Settings.GetString("Error_CannotGenerateScript"), ex);
            }
        }

        /// <summary>
        /// Создание скрипта отмены действия в соответствии с записью журнала
        /// </summary>
        /// <param name="record">Запись журнала</param>
        /// <returns>Скрипт</returns>
        public static string GetUndoSQL(LogRecord record)
        {
            try
            {
                // Mirrors the one-argument GetRedoSQL: the same null check, the same decoding
                // under the reader lock and the same empty result when a DML record's object is
                // unknown; only the final call differs.
                if (record == null)
                    return string.Empty;
                ObjectInfo info = null;
                lock (record.Reader) // Так как GetObjectInfo может вызывать функции чтения лога, а это не потокобезопасный метод
                {
                    if (record.IsDML)
                    {
                        info = record.GetObjectInfo(false);
                        if (info == null)
                            return string.Empty;
                        record.Reader.ParseRecordData(ref record, ref info); // Декодирование бинарных данных
                        if (!info.Reconstructed)
                            throw new Exception(Settings.GetString("Error_NotAllDataReconstructed"));
                    }
                }
            
                // Сгенерить скрипт
                return GetUndoSQL(record, info, noServiceSymbols: false);
            }
            catch (NullReferenceException ex)
            {
                throw new Exception(Settings.GetString("Error_CannotGenerateScript"), ex);
            }
        }

        /// <summary>
        /// Сгенерить скрипт, отменяющий действие, которое записано в записи лога
        /// </summary>
        /// <param name="record">Запись лога</param>
        /// <param name="infoDML">Определитель объекта, которых хранит данные (для шаблона генерации DML)
        /// Если шаблон не нужен, должен содержать вызов функции "parseRecordData"</param>
        /// <param name="noServiceSymbols">Не использовать служебные символы в скрипте</param>
        /// <returns>Скрипт отмены действия</returns>
        public static string GetUndoSQL(LogRecord record, ObjectInfo infoDML, bool noServiceSymbols)
        {
            // Produces the inverse of each operation: an UPDATE restores old values, an INSERT is
            // undone by DELETE, a DELETE by an INSERT of the old values, and each DDL command by
            // its opposite. Where redo reads metadata at EndLsn, undo reads it at BegLsn, the
            // state before the change.
            try
            {
                if (record == null)
                    return string.Empty;
                lock (record.Reader)
                {
                    if (record.IsDML)
                    {
                        if (infoDML == null)
                            return string.Empty;
                    }

                    var sb = new StringBuilder();
                    if (record.IsDML)
                    {
                        // Колонки в таблице только записи
                        ObjectInfo info = infoDML;
                        // Сбор ключевых колонок
                        IndexInfo pkInfo = record.Reader.SysTables.GetPrimaryKeyInfo(record.CurrentLSN, info.ID);
                        info.SetIndex(pkInfo);

                        // Колонки с данными и ключами
                        int countKey = 0;
                        int countData = 0;
                        int countDataOld = 0; // Сбор колонок с данными "раньше"
                        int countDataNew = 0; // Сбор колонок с данными "позже"
                        foreach (var column in info.Columns)
                            if (!column.IsDmlIgnored)
                                if (column.KeyId > 0)
                                    countKey++;
                                else
                                {
                                    countData++;
                                    if (column.OldValue != DBEmpty.Value)
                                        countDataOld++;
                                    if (column.NewValue != DBEmpty.Value)
                                        countDataNew++;
                                }

                        // Сгенерировать скрипт
                        switch (record.Operation)
                        {
                            // The undo UPDATE sets the old values and finds the row by its new
                            // values, the state the original UPDATE left behind.
                            case LogOperation.LOP_MODIFY_ROW:
                            case LogOperation.LOP_MODIFY_COLUMNS:
                                // UPDATE <таблица> SET [column]=<старое значение>,... WHERE [column] <= <новое значение> AND...
                                sb.Append("UPDATE " + GetBracketName(info.Owner, info.Name));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("SET");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                // Here a column enters SET only if both its old and new values are
                                // present, on top of the non-key, non-identity and non-ignored
                                // rules; the count drives the commas as in redo.
                                int countDataIgnoredByValue = 0;
                                foreach (var column in info.Columns)
                                    if (column.KeyId == 0 && column.OldValue != DBEmpty.Value && 
                                        column.NewValue != DBEmpty.Value && !column.IsIdentity && !column.IsDmlIgnored)
                                        countDataIgnoredByValue++;
                                int count = 0;
                                foreach (var column in info.Columns)
                                    if (column.KeyId == 0 && column.OldValue != DBEmpty.Value && 
                                        column.NewValue != DBEmpty.Value && !column.IsIdentity && !column.IsDmlIgnored)
                                    {
                                        count++;
                                        sb.Append(" " + GetBracketName(column.Name) + " = ");
                                        sb.Append(getSqlString(record, column.OldValue));
                                        if (count < countDataIgnoredByValue)
                                            sb.Append(",");
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    }
                                sb.Append("WHERE");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                // The row is located by the key columns' new values when the table
                                // has a key, otherwise by every non-ignored column with a new
                                // value, in which case the last condition is number countDataNew.
                                if (countKey > 0)
                                {
                                    count = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (column.KeyId > 0 && !column.IsDmlIgnored)
                                        {
                                            count++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.NewValue));
                                            sb.Append(getSqlString(record, column.NewValue));
                                            if (count < countKey)
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                else
                                {
                                    count = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (column.NewValue != DBEmpty.Value && !column.IsDmlIgnored)
                                        {
                                            count++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.NewValue));
                                            sb.Append(getSqlString(record, column.NewValue));
                                            if (count < countDataNew)
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);
                                break;

                            // An insert is undone by deleting the inserted row, located by its new
                            // values and by the key when there is one.
                            case LogOperation.LOP_INSERT_ROWS:
                                // DELETE FROM <Таблица> WHERE [column] <= <новое значение> AND...
                                sb.Append("DELETE FROM " + GetBracketName(info.Owner, info.Name));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("WHERE");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                if (countKey > 0)
                                {
                                    int count2 = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (column.KeyId > 0 && !column.IsDmlIgnored)
                                        {
                                            count2++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.NewValue));
                                            sb.Append(getSqlString(record, column.NewValue));
                                            if (count2 < countKey)
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                else
                                {
                                    int count2 = 0;
                                    foreach (ColumnInfo column in info.Columns)
                                        if (!column.IsDmlIgnored)
                                        {
                                            count2++;
                                            sb.Append(" " + getColumnNameWithConversion(column) + getWhereCondition(column, column.NewValue));
                                            sb.Append(getSqlString(record, column.NewValue));
                                            if (count2 < (countKey + countData))
                                                sb.Append(" AND");
                                            sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        }
                                }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);
                                break;

                            // A delete is undone by inserting the old values again, with
                            // IDENTITY_INSERT switched on and off around it when the table has an
                            // identity column, so the original identity value comes back.
                            case LogOperation.LOP_DELETE_ROWS:
                                // INSERT INTO <таблица>([column]...) VALUES (<старое значение>...)
                                if (info.HasIdentity)
                                {
                                    sb.Append("SET IDENTITY_INSERT " + GetBracketName(info.Owner, info.Name) + " ON");
                                    sb.Append(Environment.NewLine);
                                }
                                sb.Append("INSERT INTO " + GetBracketName(info.Owner, info.Name) + " (");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                int count3 = 0;
                                foreach (ColumnInfo column in info.Columns)
                                    if (!column.IsDmlIgnored)
                                    {
                                        count3++;
                                        sb.Append(" " + GetBracketName(column.Name));
                                        if (count3 < (countKey + countData))
                                            sb.Append(",");
                                        else
                                            sb.Append(")");
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    }
                                sb.Append("VALUES (");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                count3 = 0;
                                foreach (ColumnInfo column in info.Columns)
                                    if (!column.IsDmlIgnored)
                                    {
                                        count3++;
                                        sb.Append(" ");
                                        // OldValue is used here, where redo's INSERT uses
                                        // NewValue.
                                        sb.Append(getSqlString(record, column.OldValue));
                                        if (count3 < (countKey + countData))
                                            sb.Append(",");
                                        else
                                            sb.Append(")");
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);

                                if (info.HasIdentity)
                                {
                                    sb.Append("SET IDENTITY_INSERT " + GetBracketName(info.Owner, info.Name) + " OFF");
                                    sb.Append(Environment.NewLine);
                                }
                                break;
                        }
                    }

                    if (record.IsDDL)
                    {

                        switch (record.CommandType)
                        {
                            // Undo of DROP TABLE rebuilds the table from OldObjectInfo at BegLsn,
                            // the state before the drop, with full column definitions.
                            case LogCommandType.TableDrop: // Создание таблицы
                                if (record.DDLInfo.OldObjectInfo.Columns.Length == 0)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Информация об объекте неточная
                                
                                sb.Append("CREATE TABLE " + GetBracketName(record.DDLInfo.OldObjectInfo) + " (");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                for (int i = 0; i < record.DDLInfo.OldObjectInfo.Columns.Length; i++)
                                {
                                    ColumnInfo column = record.DDLInfo.OldObjectInfo.Columns[i];
                                    sb.Append(" " + GetBracketName(column.Name) + " ");
                                    if (column.IsComputed)
                                        sb.Append("as ");
                                    sb.Append(GetColumnDefinition(record.Reader, record.DDLInfo.BegLsn, record.DDLInfo.OldObjectInfo.ID, column, true));
                                    if (i < record.DDLInfo.OldObjectInfo.Columns.Length - 1)
                                        sb.Append(",");
                                    else
                                        sb.Append(")");
                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                }
                                if (noServiceSymbols)
                                    sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TableCreate: // Удаление таблицы
                                // Undo of CREATE TABLE is a plain DROP TABLE on the new table
                                // name.
                                sb.Append("DROP TABLE " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TableTruncate:
                                // Undo of TRUNCATE is never scripted here: it always throws, with
                                // the undo-truncate message when Settings.AllowRecoverTable is set
                                // and the generic error otherwise.
                                if (Settings.AllowRecoverTable)
                                    throw new Exception(Settings.GetString("Error_UndoTruncate")); // Можно сгенерировать скрипт undo через то, что в backup
                                else
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data

                            case LogCommandType.ViewDrop: // VIEW
                            case LogCommandType.ProcDrop:
                            case LogCommandType.FuncDrop: // Создание объекта
                            case LogCommandType.TriggerDrop:
                            case LogCommandType.RuleDrop:
                                // Dropped code objects are recreated from the source saved before
                                // the drop (OldComment); extended procedures are registered again
                                // with sp_addextendedproc, as in redo.
                                string stmt = record.DDLInfo.OldComment;
                                if (stmt == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                if (record.DDLInfo.OldObjectInfo.Type == ObjectType.ExtendedProcedure)
                                {
                                    sb.Append("EXEC master." + (record.Reader.ServerVersion <= 8 ? "dbo" : "sys") + 
                                        ".sp_addextendedproc N'" + escapeQuotes(record.DDLInfo.OldObjectInfo.Name) + "', N'" + escapeQuotes(stmt) + "'");
                                }
                                else
                                    sb.Append(stmt);
                                sb.Append(Environment.NewLine);
                                break;

                            // A dropped check constraint is added back with its old expression
                            // text and its NOT FOR REPLICATION setting.
                            case LogCommandType.CheckConstraintDrop: // Check constraint creation
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                string sql = record.DDLInfo.OldComment;
                                if (sql == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Нет необходимых данных
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("ADD CONSTRAINT " + GetBracketName(record.DDLInfo.OldObjectInfo.Name) + " CHECK");
                                if (record.DDLInfo.OldObjectInfo.IsNotForReplication)
                                    sb.Append(" NOT FOR REPLICATION");
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append(sql);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.DefaultConstraintDrop: // Default constraint creation
                                if (record.DDLInfo.ParentInfo == null || record.DDLInfo.ParentInfo.Columns == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                string sql2 = record.DDLInfo.OldComment;
                                if (sql2 == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Нет необходимых данных
                                bool found = false;
                                // The parent's columns are searched for one whose DefaultId equals
                                // the dropped constraint's ID, so ParentInfo has to describe the
                                // table before the drop for a match to exist.
                                foreach (ColumnInfo column in record.DDLInfo.ParentInfo.Columns)
                                    if (column.DefaultId == record.DDLInfo.OldObjectInfo.ID)
                                    {
                                        sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        sb.Append("ADD CONSTRAINT " + GetBracketName(record.DDLInfo.OldObjectInfo.Name));
                                        sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                        sb.Append("DEFAULT " + sql2 + " FOR " + GetBracketName(column.Name));
                                        sb.Append(Environment.NewLine);
                                        found = true;
                                        break;
                                    }
                                if (!found)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                break;

                            case LogCommandType.DefaultDrop: // Default object creation
                                string sql3 = record.DDLInfo.OldComment;
                                if (sql3 == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append(sql3);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.PrimaryKeyDrop: // Primary key constraint creation
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // The dropped primary key is read at BegLsn, while it still
                                // existed.
                                IndexInfo pkInfo = record.Reader.SysTables.GetPrimaryKeyInfo(record.DDLInfo.BegLsn, record.DDLInfo.ParentInfo.ID);
                                if (pkInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append(GetCreateUniqueConstraintSQL(record.Reader, record.DDLInfo.BegLsn, record.DDLInfo.ParentInfo, pkInfo, noServiceSymbols));
                                break;

                            case LogCommandType.ForeignKeyDrop: // Foreign key constraint deletion
                                // The dropped foreign key's definition comes from OldObjectInfo,
                                // which must be a ForeignKeyInfo.
                                if (record.DDLInfo.OldObjectInfo is ForeignKeyInfo)
                                    sb.Append(GetCreateForeignKeySQL(record.Reader, record.DDLInfo.BegLsn, record.DDLInfo.OldObjectInfo as ForeignKeyInfo, noServiceSymbols));
                                else
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript"));
                                break;

                            case LogCommandType.IndexDrop: // Unique constraint or index deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // A dropped index is recreated in its BegLsn state: as a UNIQUE
                                // constraint when flagged UniqueKey, otherwise with CREATE INDEX.
                                if ((record.DDLInfo.IndexInfo.Status & IndexStatusFlag.UniqueKey) == IndexStatusFlag.None)
                                    sb.Append(GetCreateIndexSQL(
                                        record.Reader, 
                                        record.DDLInfo.BegLsn, 
                                        record.DDLInfo.ParentInfo, 
                                        record.DDLInfo.IndexInfo, 
                                        noServiceSymbols));
                                else
                                    sb.Append(GetCreateUniqueConstraintSQL(
                                        record.Reader, 
                                        record.DDLInfo.BegLsn, 
                                        record.DDLInfo.ParentInfo, 
                                        record.DDLInfo.IndexInfo, 
                                        noServiceSymbols));
                                break;

                            case LogCommandType.IndexCreate:
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                IndexInfo infoStat = record.DDLInfo.IndexInfo;
                                if (infoStat == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // Undo of an index creation drops it, with the same
                                // constraint-or-index choice and version-dependent DROP INDEX form
                                // as redo's IndexDrop.
                                if ((record.DDLInfo.IndexInfo.Status & IndexStatusFlag.UniqueKey) == IndexStatusFlag.None)
                                {
                                    sb.Append("DROP INDEX ");
                                    if (record.Reader.ServerVersion <= 8)
                                    {
                                        sb.Append(GetBracketName(record.DDLInfo.ParentInfo));
                                        sb.Append("." + GetBracketName(infoStat.Name));
                                    }
                                    else
                                    {
                                        sb.Append(GetBracketName(infoStat.Name));
                                        sb.Append(" ON ");
                                        sb.Append(GetBracketName(record.DDLInfo.ParentInfo));
                                    }
                                }
                                else
                                {
                                    sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.IndexInfo.Name));
                                }
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.StatisticsDrop:
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                // Dropped statistics are recreated from the BegLsn state; created
                                // ones are dropped in the next case.
                                sb.Append(GetCreateIndexSQL(
                                    record.Reader, 
                                    record.DDLInfo.BegLsn, 
                                    record.DDLInfo.ParentInfo, 
                                    record.DDLInfo.IndexInfo, 
                                    noServiceSymbols));
                                break;

                            case LogCommandType.StatisticsCreate:
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("DROP STATISTICS ");
                                sb.Append(GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append("." + GetBracketName(record.DDLInfo.IndexInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TableAlter: // Table altering
                                // The arguments to CrossColumns are swapped relative to redo, so a
                                // column the change added is marked Drop and a dropped one Create,
                                // and the generated ALTER reverses the change.
                                ObjectInfo columns = ObjectInfo.CrossColumns(record.DDLInfo.NewObjectInfo, record.DDLInfo.OldObjectInfo);
                                int countType = 0; // Check column changes
                                ColumnInfo defaultColumn = null;
                                ColumnInfo checkColumn = null;
                                for (int i = 0; i < columns.Columns.Length; i++)
                                {
                                    ColumnInfo column = columns.Columns[i];
                                    if (column.NewValue is DDLCommandType)
                                        switch ((DDLCommandType) column.NewValue)
                                        {
                                            case DDLCommandType.Alter:
                                            {
                                                ColumnInfo oldColumn = record.DDLInfo.OldObjectInfo.FindColumn(column.Name);
                                                ColumnInfo newColumn = record.DDLInfo.NewObjectInfo.FindColumn(column.Name);
                                                // A binding-only change keeps oldColumn here, so its
                                                // DefaultId or CheckId is the value to restore:
                                                // non-zero binds the previous default or rule again,
                                                // zero unbinds.
                                                if (ColumnInfo.TestChanged(oldColumn, newColumn))
                                                    countType++;
                                                else if (oldColumn.DefaultId != newColumn.DefaultId)
                                                    defaultColumn = oldColumn;
                                                else if (oldColumn.CheckId != newColumn.CheckId)
                                                    checkColumn = oldColumn;
                                                break;
                                            }

                                            case DDLCommandType.Create: // Column added
                                            case DDLCommandType.Drop: // Column deleted
                                                countType++;
                                                break;
                                        }
                                }
                                if (countType > 0)
                                {
                                    // The statement targets the old table name, and restored or
                                    // re-altered columns are defined at BegLsn against the old
                                    // table ID.
                                    sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.OldObjectInfo));
                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                    // Конкретные изменения
                                    int j = 0;
                                    for (int i = 0; i < columns.Columns.Length; i++)
                                    {
                                        ColumnInfo column = columns.Columns[i];
                                        if (column.NewValue is DDLCommandType)
                                            switch ((DDLCommandType) column.NewValue)
                                            {
                                                case DDLCommandType.Drop: // Column deleted
                                                    j++;
                                                    if (j == 1)
                                                        sb.Append("DROP COLUMN ");
                                                    else
                                                        sb.Append(", ");
                                                    sb.Append(GetBracketName(column.Name));
                                                    break;

                                                case DDLCommandType.Create: // Column added
                                                    j++;
                                                    if (j == 1)
                                                        sb.Append("ADD");
                                                    else
                                                        sb.Append(",");
                                                    sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                                    sb.Append(GetBracketName(column.Name) + " ");
                                                    if (column.IsComputed)
                                                        sb.Append("as ");
                                                    sb.Append(GetColumnDefinition(record.Reader, 
                                                        record.DDLInfo.BegLsn, 
                                                        record.DDLInfo.OldObjectInfo.ID, 
                                                        column, true));
                                                    break;

                                                case DDLCommandType.Alter:
                                                    j++;
                                                    if (j == 1)
                                                        sb.Append("ALTER COLUMN ");
                                                    else
                                                        sb.Append(noServiceSymbols ? ", " : "," + Environment.NewLine);
                                                    sb.Append(GetBracketName(column.Name) + " ");
                                                    if (column.IsComputed)
                                                        sb.Append("as ");
                                                    sb.Append(GetColumnDefinition(record.Reader, 
                                                        record.DDLInfo.BegLsn, 
                                                        record.DDLInfo.OldObjectInfo.ID, 
                                                        column, true));
                                                    break;
                                            }
                                    }
                                }
                                else if (defaultColumn != null)
                                {
                                    if (defaultColumn.DefaultId != 0)
                                    {
                                        var defaultInfo = record.Reader.SysTables.GetObjectInfoById(record.CurrentLSN, defaultColumn.DefaultId, true);
                                        if (defaultInfo == null)
                                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                        sb.Append("EXEC sp_bindefault N'");
                                        sb.Append(escapeQuotes(GetBracketName(defaultInfo)));
                                        sb.Append("', N'");
                                        // Bind and unbind targets use the table name from
                                        // NewObjectInfo, the name the table has after the recorded
                                        // change.
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(defaultColumn.Name)));
                                        sb.Append("'");
                                    }
                                    else
                                    {
                                        sb.Append("EXEC sp_unbindefault N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(defaultColumn.Name)));
                                        sb.Append("'");
                                    }
                                }
                                else if (checkColumn != null)
                                {
                                    if (checkColumn.CheckId != 0)
                                    {
                                        var checkInfo = record.Reader.SysTables.GetObjectInfoById(record.CurrentLSN, checkColumn.CheckId, true);
                                        if (checkInfo == null)
                                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                        sb.Append("EXEC sp_bindrule N'");
                                        sb.Append(escapeQuotes(GetBracketName(checkInfo)));
                                        sb.Append("', N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(checkColumn.Name)));
                                        sb.Append("'");
                                    }
                                    else
                                    {
                                        sb.Append("EXEC sp_unbindrule N'");
                                        sb.Append(escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)));
                                        sb.Append(".");
                                        sb.Append(escapeQuotes(GetBracketName(checkColumn.Name)));
                                        sb.Append("'");
                                    }
                                }
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ViewAlter: // VIEW
                            case LogCommandType.ProcAlter:
                            case LogCommandType.FuncAlter: // Object alter
                            case LogCommandType.TriggerAlter:
                                // Undo of an ALTER runs the previous source (OldComment) again,
                                // with the same rewrite of its first "create" into ALTER as in
                                // redo.
                                string alter = record.DDLInfo.OldComment;
                                if (alter == string.Empty)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                int i1 = alter.ToLower().IndexOf("create");
                                if (i1 < 0)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Неправильная команда
                                alter = alter.Remove(i1, "create".Length).Insert(i1, "ALTER");
                                sb.Append(alter);
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.FuncCreate: // Object deletion
                                // Created objects are undone by dropping them by their new name
                                // from NewObjectInfo.
                                sb.Append("DROP FUNCTION " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ProcCreate: // Object deletion
                                sb.Append("DROP PROCEDURE " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.TriggerCreate: // Object deletion
                                sb.Append("DROP TRIGGER " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                if (record.DDLInfo.NewObjectInfo.Type == ObjectType.TriggerDatabase)
                                    sb.Append(" ON DATABASE");
                                else if (record.DDLInfo.NewObjectInfo.Type == ObjectType.TriggerServer)
                                    sb.Append(" ON ALL SERVER");
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.ViewCreate: // Object deletion
                                sb.Append("DROP VIEW " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.RuleCreate: // Object deletion
                                sb.Append("DROP RULE " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.CheckConstraintCreate: // Check constraint deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.NewObjectInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.DefaultConstraintCreate: // Default constraint deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.NewObjectInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.DefaultCreate: // Default deletion
                                sb.Append("DROP DEFAULT " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.PrimaryKeyCreate: // Primary key constraint deletion
                            case LogCommandType.ForeignKeyCreate: // Foreign key constraint deletion
                                if (record.DDLInfo.ParentInfo == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                sb.Append("ALTER TABLE " + GetBracketName(record.DDLInfo.ParentInfo));
                                sb.Append(noServiceSymbols ? " " : Environment.NewLine);
                                sb.Append("DROP CONSTRAINT " + GetBracketName(record.DDLInfo.NewObjectInfo.Name));
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.Rename: // Name change
                                sb.Append("EXEC sp_rename ");
                                // The rename is reversed: the current name comes from
                                // NewObjectInfo and the target name from OldObjectInfo, while the
                                // object kind (index, user type or other) is still read from
                                // OldObjectInfo.
                                switch (record.DDLInfo.OldObjectInfo.Type)
                                {
                                    case ObjectType.Index:
                                        if (record.DDLInfo.ParentInfo == null)
                                            throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // No necessary data
                                        sb.Append("N'" + escapeQuotes(GetBracketName(record.DDLInfo.ParentInfo) + "." + GetBracketName(record.DDLInfo.NewObjectInfo.Name)) + "'");
                                        sb.Append(", N'" + escapeQuotes(record.DDLInfo.OldObjectInfo.Name) + "'");
                                        sb.Append(", N'INDEX'");
                                        break;

                                    case ObjectType.Type:
                                        sb.Append("N'" + escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)) + "'");
                                        sb.Append(", N'" + escapeQuotes(record.DDLInfo.OldObjectInfo.Name) + "'");
                                        sb.Append(", N'USERDATATYPE'");
                                        break;

                                    default:
                                        sb.Append("N'" + escapeQuotes(GetBracketName(record.DDLInfo.NewObjectInfo)) + "'");
                                        sb.Append(", N'" + escapeQuotes(record.DDLInfo.OldObjectInfo.Name) + "'");
                                        break;
                                }
                                sb.Append(Environment.NewLine);
                                break;

                            case LogCommandType.UddtDrop:
                                // A dropped user type is recreated from its definition read at
                                // BegLsn.
                                TypeInfo infoType = record.Reader.SysTables.GetTypeInfo(record.DDLInfo.BegLsn, record.DDLInfo.OldObjectInfo.ID);
                                if (infoType == null)
                                    throw new Exception(Settings.GetString("Error_CannotGenerateScript")); // Нет необходимых данных
                                sb.Append(GetCreateUddtSQL(record.Reader, record.DDLInfo.BegLsn, infoType, noServiceSymbols));
                                break;

                            case LogCommandType.UddtCreate:
                                if (record.Reader.ServerVersion <= 8)
                                    sb.Append("EXEC sp_droptype N'" + escapeQuotes(record.DDLInfo.NewObjectInfo.Name) + "'");
                                else
                                    sb.Append("DROP TYPE " + GetBracketName(record.DDLInfo.NewObjectInfo));
                                sb.Append(Environment.NewLine);
                                break;

                            default:
                                throw new Exception(Settings.GetString("Error_ObjectNotSupported"));
                        }
                    }

                    return sb.ToString();
                }
            }
            catch (NullReferenceException ex)
            {
                throw new Exception(Settings.GetString("Error_CannotGenerateScript"), ex);
            }
        }

        /// <summary>
        /// Формирует комментарии к скрипту, отменящему действия или воспроизводящему операцию.
        /// </summary>
        /// <param name="record">Запись лога</param>
        /// <param name="info">Информация об объекте (колонках). Может сдержать новые данные, которые использяться в записи</param>
        /// <returns>Комментарии. Строка пуста, если комментарии не требуются</returns>
        public static string GetRedoWarnings(LogRecord record, ref ObjectInfo info)
        {
            // Returns at most one localized warning for a DML record, checked in order: the table
            // no longer exists, then the table has no primary key at the record's LSN. DDL records
            // and a null record give an empty string.
            if (record == null)
                return string.Empty;
            lock (record.Reader)
            {
                if (record.IsDML)
                {
                    // When the caller passes no usable info, it is fetched and written back
                    // through the ref parameter, so the caller can pass the same object on to
                    // script generation.
                    if (info == null || info.Columns == null)
                    {
                        info = record.GetObjectInfo(false);
                        if (info == null)
                            return string.Empty;
                    }
                    // Existence is tested at LogLSN.MaxValue, the highest LSN, so the check
                    // concerns the table's latest known state, where a generated script would run.
                    if (!record.Reader.SysTables.TestObjectExists(LogLSN.MaxValue, info.ID))
                        return Settings.GetString("Warning_TableNotExists", GetBracketName(record.Owner, record.ObjectName));

                    // Without a primary key the generated statements locate rows by their column
                    // values, which is what this warning flags.
                    IndexInfo indexInfo = record.Reader.SysTables.GetPrimaryKeyInfo(record.CurrentLSN, info.ID); // Сбор ключевых колонок
                    if (indexInfo == null)
                        return Settings.GetString("Warning_TableNoPK", GetBracketName(record.Owner, record.ObjectName));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Формирует комментарии к скрипту, отменящему действия или воспроизводящему операцию.
        /// </summary>
        /// <param name="record">Запись лога</param>
        /// <param name="info">Информация об объекте (колонках). Может сдержать новые данные, которые использяться в записи</param>
        /// <returns>Комментарии. Строка пуста, если комментарии не требуются</returns>
        public static string GetUndoWarnings(LogRecord record, ref ObjectInfo info)
        {
            // Same checks, order and ref behavior as GetRedoWarnings, since undo scripts depend on
            // the same table existence and primary key.
            if (record == null)
                return string.Empty;
            lock (record.Reader)
            {
                if (record.IsDML)
                {
                    if (info == null || info.Columns == null)
                    {
                        info = record.GetObjectInfo(false);
                        if (info == null)
                            return string.Empty;
                    }
                    if (!record.Reader.SysTables.TestObjectExists(LogLSN.MaxValue, info.ID))
                        return Settings.GetString("Warning_TableNotExists", GetBracketName(record.Owner, record.ObjectName));

                    IndexInfo indexInfo = record.Reader.SysTables.GetPrimaryKeyInfo(record.CurrentLSN, info.ID); // Сбор ключевых колонок
                    if (indexInfo == null)
                        return Settings.GetString("Warning_TableNoPK", GetBracketName(record.Owner, record.ObjectName));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Сгенерить SQL создания колонки как часть CREATE / ALTER TABLE.
        /// </summary>
        /// <param name="reader">Объект чтения лога</param>
        /// <param name="lsn">LSN записи журнала</param>
        /// <param name="objectId">Идентификатор таблицы</param>
        /// <param name="column">Колонка</param>
        /// <param name="fullDefinition">Скрипт создания реальной таблицы или скрипт создания на основе данных из лога</param>
        /// <returns>Скрипт</returns>
        public static string GetColumnDefinition(LogReaderSQL reader, LogLSN lsn, int objectId, ColumnInfo column, bool fullDefinition)
        {
            var sb = new StringBuilder();
            if (!column.IsComputed)
            {
                // Utype equal to Xtype means a built-in type, written as TypeName. Otherwise a CLR
                // type name is used when present, then a user type looked up at lsn, and TypeName
                // as the last fallback when that lookup finds nothing. User types are
                // schema-qualified above version 8, as in [dbo].[Phone], and name-only at 8 or
                // lower.
                if (column.Utype == (int) column.Xtype)
                    sb.Append(column.TypeName);
                else
                {
                    string typeName = column.CLRTypeName;
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        sb.Append(typeName);
                    }
                    else
                    {
                        var type = reader.SysTables.GetTypeInfo(lsn, column.Utype);
                        if (type == null)
                            sb.Append(column.TypeName);
                        else
                        {
                            if (reader.ServerVersion <= 8)
                                sb.Append(GetBracketName(type.Name));
                            else
                                sb.Append(GetBracketName(type.Owner, type.Name));
                        }
                    }
                }
                if (fullDefinition) // Скрипт создания реальной таблицы. Включаем identity, rowguid, collate, null/not null
                {
                    if (column.IsIdentity)
                    {
                        sb.Append(" identity");
                        // Seed and increment are written only when the increment is non-zero: seed
                        // 100 with increment 5 gives identity(100,5). An increment of 0 leaves a
                        // bare identity, which SQL Server treats as (1,1).
                        if (column.IdentityIncr != 0)
                            sb.Append("(" + column.IdentitySeed + "," + column.IdentityIncr + ")");
                        if ((column.Status & ColumnStatus.IdentityNotForRepl) != ColumnStatus.None)
                            sb.Append(" not for replication");
                    }
                    if ((column.Status & ColumnStatus.RowGuid) != ColumnStatus.None)
                        sb.Append(" rowguidcol");
                    // Collation ID 0 writes no COLLATE clause, and a non-zero ID that
                    // Collations.CollationNameFromID cannot name (empty result) is left out too.
                    if (column.CollationId != 0)
                    {
                        string collate = Collations.CollationNameFromID(column.CollationId);
                        if (collate != string.Empty)
                            sb.Append(" collate " + collate);
                    }
                    // Nullability is always spelled out in the full form, so the server's default
                    // nullability setting does not decide it.
                    if (column.Nullable)
                        sb.Append(" null");
                    else
                        sb.Append(" not null");
                }
            }
            else
            {
                // A computed column has no type of its own; its expression text is read from the
                // system comments for the table ID and column Id at lsn.
                sb.Append(reader.SysTables.GetSyscomment(lsn, objectId, column.Id)); // Вычислить выражение
                // persisted is added for a stored computed column, and not null is written only
                // there, because SQL Server accepts NOT NULL on a computed column only when it is
                // persisted.
                if (column.IsPersisted)
                {
                    sb.Append(" persisted");
                    if (!column.Nullable)
                        sb.Append(" not null");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Поставить имя в скобки и обработать скобки в имени
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Новое имя вида [name]</returns>
        public static string GetBracketName(string name)
        {
            // Closing brackets are doubled, the escape inside a bracketed identifier, so a]b
            // becomes [a]]b]; opening brackets need no escaping. A null name throws
            // NullReferenceException.
            return '[' + name.Replace("]", @"]]") + ']';
        }

        /// <summary>
        /// Поставить имена в скобки и обработать скобки в каждом из имен
        /// </summary>
        /// <param name="schema">Идентификатор схемы</param>
        /// <param name="name">Имя</param>
        /// <returns>Новое имя вида [schema].[name]</returns>
        public static string GetBracketName(string schema, string name)
        {
            // An empty schema leaves the name unqualified: ("", "t") gives [t] and ("dbo", "t")
            // gives [dbo].[t].
            if (schema != string.Empty)
                return GetBracketName(schema) + '.' + GetBracketName(name);
            return GetBracketName(name);
        }

        /// <summary>
        /// Поставить имена в скобки и обработать скобки в каждом из имен
        /// </summary>
        /// <param name="info">Определитель объекта</param>
        /// <returns>Новое имя вида [schema].[name]</returns>
        public static string GetBracketName(ObjectInfo info)
        {
            // The same rule applied to an object's Owner and Name.
            if (info.Owner != string.Empty)
                return GetBracketName(info.Owner) + '.' + GetBracketName(info.Name);
            return GetBracketName(info.Name);
        }

        /// <summary>
        /// Удалить перевод строки и символы табуляции на данном месте
        /// </summary>
        /// <param name="text">Текст</param>
        /// <returns>Текст без символов новой строки и табуляции</returns>
        private static string removeNewLine(string text)
        {
            // Newline, carriage return and tab characters are removed one at a time. pos is not
            // advanced after a removal because the next character shifts into that position, so
            // "a\r\n\tb" becomes "ab".
            char[] target = new char[]{'\n', '\r', '\t'};
            int pos = 0;
            do
            {
                pos = text.IndexOfAny(target, pos);
                if (pos != -1)
                    text = text.Remove(pos, 1);
            } while (pos != -1);
            return text;
        }

        /// <summary>
        /// Удвоить одинарные кавычки для вставки текста в строковый литерал SQL
        /// </summary>
        /// <param name="text">Текст</param>
        /// <returns>Текст с экранированными кавычками</returns>
        private static string escapeQuotes(string text)
        {
            // A null text is returned as null; otherwise each single quote is doubled, the SQL
            // string literal escape, so O'Neil becomes O''Neil.
            if (text == null)
                return text;
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Получить строку кода, отображающую значение column для SQL
        /// </summary>
        /// <param name="record">Логическая запись</param>
        /// <param name="value">Колонка</param>
        /// <returns>Строка кода, отображающую значение колонки</returns>
        private static string getSqlString(LogRecord record, object value)
        {
            // A BlobPointer is resolved through the reader at the record's LSN. Its size is read
            // first, so an unreadable blob (negative size) or one larger than Settings.BlobMaxSize
            // fails before any content is loaded.
            if (value is BlobPointer)
            {
                // Проверка размера большого значения
                long size = record.Reader.ReadBlobSize(record.CurrentLSN, value as BlobPointer, null);
                if (size < 0)
                    throw new Exception(Settings.GetString("Error_CannotReconstructBlob"));
                if (size > Settings.BlobMaxSize)
                    throw new Exception(Settings.GetString("Error_TooLargeBlob", size));
                // Собрать значение
                object newValue = record.Reader.ReadBlob(record.CurrentLSN, value as BlobPointer, null);
                // A null result means the content could not be assembled, which is reported like
                // an unreadable size.
                if (newValue == null)
                    throw new Exception(Settings.GetString("Error_CannotReconstructBlob"));
                // Привести значение к sql-формату
                return DataReader.ValueToSqlString(newValue);
            }

            // Every other value, including null, goes straight to DataReader.ValueToSqlString for
            // literal formatting.
            return DataReader.ValueToSqlString(value);
        }

        /// <summary>
        /// Only CLR-typed columns (Xtype UddtCLR) whose Utype is Geography, Geometry or HierarchyId
        /// are wrapped, as CONVERT(VARBINARY(MAX),[col]), so the WHERE clause compares their binary
        /// form; geography and geometry values cannot be compared with = directly. All other
        /// columns keep the bracketed name.
        /// </summary>
        private static string getColumnNameWithConversion(ColumnInfo column)
        {
            string name = GetBracketName(column.Name);
            if (column.Xtype == ColumnType.UddtCLR)
            {
                switch ((ColumnCLRType) column.Utype)
                {
                    case ColumnCLRType.Geography:
                    case ColumnCLRType.Geometry:
                    case ColumnCLRType.HierarchyId:
                        name = "CONVERT(VARBINARY(MAX)," + name + ")";
                        break;
                }
            }
            return name;
        }

        /// <summary>
        /// NULL cannot be matched with =, so a null or DBNull value gets " is ". text, ntext and
        /// image columns do not support =, so they use " like "; every other type uses " = ".
        /// </summary>
        private static string getWhereCondition(ColumnInfo column, object value)
        {
            if (value == null || value is System.DBNull)
                return " is ";
            switch (column.Xtype)
            {
                case ColumnType.text:
                case ColumnType.ntext:
                case ColumnType.img:
                    return " like ";
                default:
                    return " = ";
            }
        }
    }
}
