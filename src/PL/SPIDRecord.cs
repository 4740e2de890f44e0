/*
 * Holds one session record identified by a SPID and its login time, plus details filled in later:
 * a UID, a logout time and trimmed text fields for application, host, NT domain and user, and SQL
 * login and user. Equality and hashing use only the SPID and login time, so two records with the
 * same pair compare equal whatever their other fields hold, which lets the pair serve as the
 * record's key.
 */
using System;

namespace Quest.LogReader.SqlServer.PL
{
    public class SPIDRecord
	{
        private int    m_spid;
        private int    m_uid = 0;

        private DateTime m_loginTime = DateTime.MinValue;
        /// <summary>
        /// MinValue means no logout has been recorded; FindWithin in the dictionary treats such a
        /// record as a session that is still open.
        /// </summary>
        private DateTime m_logoutTime = DateTime.MinValue;

        private string m_application = string.Empty;
        private string m_host = string.Empty;
        private string m_ntdomain = string.Empty;
        private string m_ntuser = string.Empty;
        private string m_sqllogin = string.Empty;
        private string m_sqluser = string.Empty;

        public SPIDRecord(int spid, DateTime loginTime)
        {
            m_spid      = spid;
            m_loginTime = loginTime;
        }

        public int SPID
        {
            get { return m_spid; }
        }

        public DateTime LoginTime
        {
            get { return m_loginTime; }
        }

        public int UID
        {
            get { return m_uid; }
            set { m_uid = value; }
        }

        public DateTime LogoutTime
        {
            get { return m_logoutTime; }
            set { m_logoutTime = value; }
        }

        public string Application
        {
            get { return m_application; }
            // Each string setter trims its value, so stored text never has leading or trailing
            // whitespace; assigning null throws from Trim.
            set { m_application = value.Trim(); }
        }

        public string Host
        {
            get { return m_host; }
            set { m_host = value.Trim(); }
        }

        public string NtDomain
        {
            get { return m_ntdomain; }
            set { m_ntdomain = value.Trim(); }
        }
        
        public string NtUser
        {
            get { return m_ntuser; }
            set { m_ntuser = value.Trim(); }
        }

        public string SQLLogin
        {
            get { return m_sqllogin; }
            set { m_sqllogin = value.Trim(); }
        }

        public string SQLUser
        {
            get { return m_sqluser; }
            set { m_sqluser = value.Trim(); }
        }
        
        public override int GetHashCode()
        {
            return RecordHashCode(m_spid, m_loginTime);
        }

        /// <summary>
        /// Static so a caller can get the hash of a key pair without building a record. The time is
        /// formatted to 100-nanosecond precision, so SPID 52 hashes the text "52 " followed by 21
        /// digits; equal pairs give equal hashes, which keeps it consistent with Equals.
        /// </summary>
        public static int RecordHashCode(int spid, DateTime loginTime)
        {
            return (spid.ToString() + " " + loginTime.ToString("yyyyMMddHHmmssfffffff")).GetHashCode();
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is SPIDRecord))
            {
                return false;
            }

            // Login times must match exactly as DateTime values, not just to the second.
            return m_spid == (obj as SPIDRecord).m_spid && m_loginTime == (obj as SPIDRecord).m_loginTime;
        }
	}
}
