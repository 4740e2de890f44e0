/*
 * Decides whether a log command belongs in a per-table view. The command must be DML on the chosen
 * table, fall within the optional date bounds, and, when a condition for its insert, update or
 * delete type is set, satisfy that condition. Conditions are evaluated with a one-row DataTable
 * that has an "old." and a "new." column for each non-computed table column, plus a boolean result
 * column whose Expression is set to the condition. IsInFilter refills that single row from the
 * parsed record on every call and reads the boolean back, so the row's contents are overwritten
 * each time.
 */
using System;
using System.Data;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
    internal class TableFilter : ILRFilterT<LogCommand>
    {
        #region Private data
        private DateTime m_dateBeg = DateTime.MinValue;
        private DateTime m_dateEnd = DateTime.MaxValue;
        /// <summary>
        /// IsInFilter returns this value when parsing or evaluating a condition throws.
        /// </summary>
        private bool m_showUnreconstruable = true;
        private string m_conditionInsert = "";
        private string m_conditionUpdate = "";
        private string m_conditionDelete = "";
        private ObjectInfo m_table = null;
        private DataTable m_filterTable;
        private DataRow m_filterRow;
        private DataColumn m_filterColumn;
        #endregion

        #region Construction
        public TableFilter(ObjectInfo table)
            : this(table, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// The DataTable is built only when at least one condition is non-empty; otherwise the
        /// three filter fields stay null, and IsInFilter never reaches them because it evaluates
        /// only when a matching condition is non-empty.
        /// </summary>
        public TableFilter(ObjectInfo table, 
            string conditionInsert, 
            string conditionUpdate, 
            string conditionDelete)
        {
            m_table = table;
            m_conditionInsert = conditionInsert;
            m_conditionUpdate = conditionUpdate;
            m_conditionDelete = conditionDelete;
            if (m_conditionInsert != string.Empty || m_conditionUpdate != string.Empty || m_conditionDelete != string.Empty)
            {
                m_filterTable = new DataTable();
                foreach (ColumnInfo column in m_table.Columns)
                {
                    if (column.IsComputed)
                        continue;
                    // Column types are object, except DBDate, DBDateTimeOffset and DateTime2,
                    // which are stored as DateTime, and DBTime, which is stored as long.
                    Type t = typeof(object);
                    if (column.DataType == typeof(DBDate) || column.DataType == typeof(DBDateTimeOffset) || column.DataType == typeof(DateTime2))
                        t = typeof(DateTime);
                    else if (column.DataType == typeof(DBTime))
                        t = typeof(long);
                    m_filterTable.Columns.Add("old." + column.Name, t);
                    m_filterTable.Columns.Add("new." + column.Name, t);
                }
                // The GUID name keeps the result column from clashing with any "old." or "new."
                // column. The single row is added once and reused for every evaluation.
                m_filterColumn = m_filterTable.Columns.Add("_" + Guid.NewGuid().ToString(), typeof(bool));
                m_filterRow = m_filterTable.NewRow();
                m_filterTable.Rows.Add(m_filterRow);
            }
        }
        #endregion

        #region Properties
        public ObjectInfo Table
        {
            get {return m_table; }
        }

        public DateTime DateBeg
        {
            get {return m_dateBeg; }
            set {m_dateBeg = value; }
        }

        public DateTime DateEnd
        {
            get {return m_dateEnd; }
            set {m_dateEnd = value; }
        }

        public bool ShowUnreconstruable
        {
            get {return m_showUnreconstruable; }
            set {m_showUnreconstruable = value; }
        }

        public string ConditionInsert
        {
            get {return m_conditionInsert; }
        }

        public string ConditionUpdate
        {
            get {return m_conditionUpdate; }
        }

        public string ConditionDelete
        {
            get {return m_conditionDelete; }
        }
        #endregion

        #region ILRFilterT Members

        /// <summary>
        /// The filter always reports itself as set, and Clear does nothing, so its state changes
        /// only through the constructor and the date and flag properties.
        /// </summary>
        public bool IsClear
        {
            get {return false;}
        }

        public void Clear()
        {
        }

        #endregion
        #region IFilter Members

        public bool IsInFilter(LogCommand value)
        {
            if (!value.IsDML)
                return false;
            if (value.ObjectId != m_table.ID)
                return false;

            // DateBeg left at MinValue disables the lower bound.
            if (m_dateBeg != DateTime.MinValue)
            {
                if (value.CurrentDate < m_dateBeg)
                    return false;
            }
            if (m_dateEnd != DateTime.MinValue)
            {
                if (value.CurrentDate > m_dateEnd)
                    return false;
            }


            if (
                (value.CommandType == LogCommandType.RowInsert && m_conditionInsert != string.Empty) || 
                (value.CommandType == LogCommandType.RowUpdate && m_conditionUpdate != string.Empty) || 
                (value.CommandType == LogCommandType.RowDelete && m_conditionDelete != string.Empty)
                )
            {
                // Any exception from parsing, evaluation or conversion lands in the outer catch,
                // which returns ShowUnreconstruable instead of rejecting the command.
                try
                {
                    LogRecord record = value.Record;
                    ObjectInfo recordTable = record.GetObjectInfo(false);
                    value.Reader.ParseRecordData(ref record, ref recordTable);
                    // Updates that are not yet reconstructed get a reconstruction attempt so that
                    // their old values are available. A failure is ignored, and evaluation goes on
                    // with whatever values parsing produced.
                    try
                    {
                        if (!recordTable.Reconstructed &&
                             value.CommandType == LogCommandType.RowUpdate)
                        {
                            value.Reader.ReconstructRecord(ref record, ref recordTable, null);
                        }
                    }
                    catch
                    {
                    }

                    // With the expression removed while the row is refilled, every data column is
                    // reset to DBNull so that values from the previous command do not carry over.
                    // Inserts then leave the old.* columns null, and deletes leave the new.*
                    // columns null.
                    m_filterColumn.Expression = string.Empty;
                    foreach (DataColumn column in m_filterTable.Columns)
                    {
                        if (column != m_filterColumn)
                            m_filterRow[column] = DBNull.Value;
                    }
                    foreach (ColumnInfo column in recordTable.Columns)
                    {
                        if (column.IsComputed)
                            continue;
                        if (value.CommandType != LogCommandType.RowInsert)
                        {
                            // A record column with no matching filter column is skipped.
                            if (m_filterTable.Columns.Contains("old." + column.Name))
                                m_filterRow["old." + column.Name] = column.OldValue;
                        }
                        if (value.CommandType != LogCommandType.RowDelete)
                        {
                            if (m_filterTable.Columns.Contains("new." + column.Name))
                                m_filterRow["new." + column.Name] = column.NewValue;
                        }
                    }

                    switch (value.CommandType)
                    {
                        case LogCommandType.RowInsert: m_filterColumn.Expression = m_conditionInsert; break;
                        case LogCommandType.RowUpdate: m_filterColumn.Expression = m_conditionUpdate; break;
                        case LogCommandType.RowDelete: m_filterColumn.Expression = m_conditionDelete; break;
                    }

                    // Setting Expression makes the DataTable compute the boolean for the single
                    // row, and false rejects the command. A DBNull result makes Convert.ToBoolean
                    // throw, and the catch turns that into ShowUnreconstruable.
                    if (!Convert.ToBoolean(m_filterRow[m_filterColumn]))
                        return false;
                }
                catch
                {
                    return m_showUnreconstruable;
                }


            }
            return true;
        }
        #endregion

        #region String representation
        /// <summary>
        /// Lists feature names only, not values; each condition entry appears whenever its string
        /// is non-null, even when it is empty.
        /// </summary>
        public string GetInfo()
        {
            try
            {
                StringBuilder info = new StringBuilder();
                info.Append("Table filter");
                info.Append(", Check dates");
                info.Append(", Show Unreconstruable");
                if (m_conditionInsert != null)
                    info.Append(", Condition Insert");
                if (m_conditionUpdate != null)
                    info.Append(", Condition Update");
                if (m_conditionDelete != null)
                    info.Append(", Condition Delete");
                return info.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any exception while formatting, such as one from tableToString, returns the exception
        /// message instead of the description.
        /// </summary>
        public override string ToString()
        {
            try
            {
                StringBuilder info = new StringBuilder();
                info.AppendLine("Table filter:");
                info.AppendLine("\tCheck dates: from " + m_dateBeg + " to " + m_dateEnd);
                info.AppendLine("\tShow Unreconstruable: " + m_showUnreconstruable);
                info.AppendLine("\tTable: " + tableToString(m_table));
                info.AppendLine("\tCondition Insert: " + (m_conditionInsert ?? string.Empty));
                info.AppendLine("\tCondition Update: " + (m_conditionUpdate ?? string.Empty));
                info.AppendLine("\tCondition Delete: " + (m_conditionDelete ?? string.Empty));
                return info.ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Produces FullName followed by a parenthesized, comma-separated list of each column's
        /// name and type name, adding "not null" for non-nullable columns, for example "FullName
        /// (id int not null, note varchar)".
        /// </summary>
        private string tableToString(ObjectInfo table)
        {
            string result = table.FullName + " (";
            for (int i = 0; i < table.Columns.Length; i++)
            {
                if (i > 0)
                    result += ", ";
                ColumnInfo column = table.Columns[i];
                result += column.Name + " " + column.TypeName;
                if (!column.Nullable)
                    result += " not null";
            }
            result += ")";
            return result;
        }
        #endregion
    }
}
