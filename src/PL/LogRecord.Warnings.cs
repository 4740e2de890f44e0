/*
 * Holds a record's warning texts and its split and DDL markers, and reports each change to the
 * owning reader's record collection by this record's index. The warning list is created on the
 * first add and dropped on clear.
 */
using System;


namespace Quest.LogReader.SqlServer.PL
{
    /// <summary>
    /// LogRecord class
    /// </summary>
    public partial class LogRecord : LRObjectT<LogLSN>, ILRSerializable
    {
        #region Object Model
        public void AddWarning(string warning)
        {
            // Whitespace-only warnings are ignored and trigger no change notification.
            if (warning.Trim() == string.Empty)
            {
                return;
            }
            if (m_warnings == null)
            {
                m_warnings = new System.Collections.Specialized.StringCollection();
            }
            m_warnings.Add(warning);
            fixChanged();
        }
        public string[] GetWarnings()
        {
            if (m_warnings == null || m_warnings.Count == 0)
            {
                // Returns an empty array rather than null, so callers can loop without a check.
                return new string[0];

            }
            // Copies into a fresh array, so callers cannot alter the stored list.
            string[] words = new string[m_warnings.Count];
            for (int i = 0; i < m_warnings.Count; i++)
            {
                words[i] = m_warnings[i];
            }
            return words;

        }
        public void ClearWarnings()
        {
            // Resets to the lazy state; GetWarnings then returns an empty array.
            m_warnings = null;
            fixChanged();
        }
        #endregion Object Model

        #region Engine Methods


        internal void MarkAsSplit()
        {
            m_isSplit = true;
            fixChanged();
        }
        internal void MarkDDL(DDLInfo ddlInfo)
        {
            m_ddlInfo = ddlInfo;
            fixChanged();
        }
        private void fixChanged()
        {
            // Notifies the collection using this record's position, so m_reader and m_index must
            // be set first.
            m_reader.Records.FixChanged(m_index);
        }
        #endregion Engine Methods
    }
}
