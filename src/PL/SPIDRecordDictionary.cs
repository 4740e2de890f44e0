/*
 * Stores session records in a two-level index: a Hashtable keyed by SPID whose values are
 * ListDictionary objects keyed by login time. The Add, Remove and Contains methods and the indexer
 * all go through the private findRecord, addRecord and removeRecord helpers, which keep a separate
 * record count in step and drop a SPID's list once it is empty. FindWithin picks the session that
 * was open for a SPID at a given moment, and GetAllValues flattens both levels into one array.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Quest.LogReader.SqlServer.PL
{
    public class SPIDRecordDictionary
	{
        private Hashtable m_spids;
        /// <summary>
        /// Kept separately because the Hashtable counts SPIDs, not records; addRecord and
        /// removeRecord change it only when a record is really added or removed.
        /// </summary>
        private int m_count = 0;

        public SPIDRecordDictionary()
        {
            m_spids = new Hashtable();
        }

        public int Count
        {
            get { return m_count; }
        }

        /// <summary>
        /// Returns value by key.
        /// </summary>
        public SPIDRecord this[int spid, DateTime loginTime]
        {
            get { return findRecord(spid, loginTime); }
        }

        public void Clear()
        {
            m_spids.Clear();
            m_count = 0;
        }

        public void Add(SPIDRecord record)
        {
            // If a record with the same SPID and login time is already stored, the stored instance
            // is kept and the argument is ignored.
            if (findRecord(record.SPID, record.LoginTime) == null)
                addRecord(record);
        }

        /// <summary>
        /// Searches for the same record and adds a new one if it's not fpund.
        /// </summary>
        public SPIDRecord Add(int spid, DateTime loginTime)
        {
            // Returns the stored instance when one exists, so callers can set its fields and see
            // them in later lookups.
            SPIDRecord record = findRecord(spid, loginTime);
            if (record == null)
            {
                record = new SPIDRecord(spid, loginTime);
                addRecord(record);
            }
            return record;
        }

        public void Remove(SPIDRecord record)
        {
            removeRecord(record.SPID, record.LoginTime);
        }

        public void Remove(int spid, DateTime loginTime)
        {
            removeRecord(spid, loginTime);
        }

        public bool Contains(SPIDRecord record)
        {
            return findRecord(record.SPID, record.LoginTime) != null;
        }

        public bool Contains(int spid, DateTime loginTime)
        {
            return findRecord(spid, loginTime) != null;
        }

        /// <summary>
        /// Searches for the active record.
        /// </summary>
        public SPIDRecord FindWithin(int spid, DateTime activeTime)
        {
            // Only records logged in at or before activeTime qualify. An open record (no logout)
            // becomes the best so far when its login is later than the best open one seen; a
            // closed record whose logout is after activeTime is returned at once. Example: logins
            // 10:00 (logout 10:30) and 11:00 (open); activeTime 10:15 gives the 10:00 record,
            // 11:20 gives the 11:00 record. Returns null when the SPID is unknown or nothing
            // qualifies.
            ListDictionary records = (ListDictionary)m_spids[spid];
            if (records != null)
            {
                DateTime loginTime = DateTime.MinValue;
                SPIDRecord best = null;
                foreach (SPIDRecord record in records.Values)
                {
                    if (record.LoginTime > loginTime && record.LoginTime <= activeTime)
                    {
                        if (record.LogoutTime == DateTime.MinValue)
                        {
                            loginTime = record.LoginTime;
                            best      = record;
                        }
                        else if (record.LogoutTime > activeTime)
                        {
                            best = record;
                            break;
                        }
                    }
                }
                return best;
            }
            return null;
        }
        
        public SPIDRecord[] GetAllValues()
        {
            ArrayList arrayList = new ArrayList();
            // The array follows Hashtable and ListDictionary enumeration order; it is not sorted
            // by SPID or time.
            foreach (ListDictionary items in m_spids.Values)
            {
                foreach (SPIDRecord item in items.Values)
                {
                    arrayList.Add(item);
                }
            }

            return arrayList.ToArray(typeof(SPIDRecord)) as SPIDRecord[];
        }
        
        private void addRecord(SPIDRecord record)
        {
            ListDictionary records = (ListDictionary)m_spids[record.SPID];
            if (records == null)
            {
                records = new ListDictionary();
                m_spids[record.SPID] = records;
            }
            // Checking the inner list as well keeps the count correct when a record with the same
            // login time is already there.
            if (records[record.LoginTime] == null)
            {
                records[record.LoginTime] = record;
                m_count++;
            }
        }

        private void removeRecord(int spid, DateTime date)
        {
            ListDictionary records = (ListDictionary)m_spids[spid];
            if (records != null && records.Contains(date))
            {
                records.Remove(date);
                // Dropping the emptied list stops FindWithin and GetAllValues from visiting SPIDs
                // that have no records.
                if (records.Count == 0)
                    m_spids.Remove(spid);
                m_count--;
            }
        }

        private SPIDRecord findRecord(int spid, DateTime date)
        {
            ListDictionary records = (ListDictionary)m_spids[spid];
            return records == null ? null : (SPIDRecord)(records[date]);
        }
	}
}
