/*
 * Identifies one stored row version by its table id, its key value and a sequence number that sets
 * it apart from other versions of the same key.
 */
namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    internal class VersionID
    {
        private int m_tableId;
        private long m_key;
        private long m_versionId;

        /// <summary>
        /// Values are fixed at construction and exposed read-only.
        /// </summary>
        public VersionID(int tableId, long key, long versionId)
        {
            m_tableId = tableId;
            m_key = key;
            m_versionId = versionId;
        }

        public int TableID
        {
            get { return m_tableId; }
        }

        public long Key
        {
            get { return m_key; }
        }

        public long ID
        {
            get { return m_versionId; }
        }
    }
}
