using System;
using System.Globalization;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Filter of the record and command views, filled by the filter control. Each section is
	/// tested only while its Check flag is set; a record passes when it passes every such section.
	/// Names compare without regard to case; a value the record does not know (no SPID
	/// information, no object) never matches a list.
	/// </summary>
	public class LogFilterRecord : ILRFilterT<LogRecord>, ILRFilterT<LogCommand>
	{
		/// <summary>
		/// What the operations list of the control holds: command types or log operations.
		/// </summary>
		public enum FilterMode
		{
			Command,
			Operation
		}

		private FilterMode m_mode = FilterMode.Operation;

		private bool m_checkDates;
		private DateTime m_dateBeg;
		private DateTime m_dateEnd;
		private bool m_checkTransaction;
		private string m_transactionId;
		private bool m_checkLsn;
		private LogLSN m_lsnBeg;
		private LogLSN m_lsnEnd;
		private bool m_checkTables;
		private string[] m_tables;
		private bool m_checkPages;
		private string m_pageId;
		private string m_slotId;
		private bool m_checkCommands;
		private LogCommandType[] m_commands;
		private bool m_checkOperations;
		private LogOperation[] m_operations;
		private bool m_checkLogins;
		private string[] m_logins;
		private bool m_checkSpids;
		private int[] m_spids;
		private bool m_checkUsers;
		private string[] m_users;
		private bool m_checkHosts;
		private string[] m_hosts;
		private bool m_checkApplications;
		private string[] m_applications;

		public LogFilterRecord()
		{
			Clear();
		}

		public FilterMode Mode
		{
			get { return m_mode; }
			set { m_mode = value; }
		}

		public bool CheckDates { get { return m_checkDates; } set { m_checkDates = value; } }
		/// <summary>
		/// DateTime.MinValue leaves the start open.
		/// </summary>
		public DateTime DateBeg { get { return m_dateBeg; } set { m_dateBeg = value; } }
		/// <summary>
		/// DateTime.MaxValue leaves the end open.
		/// </summary>
		public DateTime DateEnd { get { return m_dateEnd; } set { m_dateEnd = value; } }

		public bool CheckTransaction { get { return m_checkTransaction; } set { m_checkTransaction = value; } }
		/// <summary>
		/// As shown in the views ("0000:000002c0"); leading zeros may be left out.
		/// </summary>
		public string TransactionID { get { return m_transactionId; } set { m_transactionId = value; } }

		public bool CheckLSN { get { return m_checkLsn; } set { m_checkLsn = value; } }
		/// <summary>
		/// Null leaves the start open.
		/// </summary>
		public LogLSN LSNBeg { get { return m_lsnBeg; } set { m_lsnBeg = value; } }
		/// <summary>
		/// Null leaves the end open.
		/// </summary>
		public LogLSN LSNEnd { get { return m_lsnEnd; } set { m_lsnEnd = value; } }

		public bool CheckTables { get { return m_checkTables; } set { m_checkTables = value; } }
		/// <summary>
		/// Full object names ("owner.name").
		/// </summary>
		public string[] Tables { get { return m_tables; } set { m_tables = value; } }

		public bool CheckPages { get { return m_checkPages; } set { m_checkPages = value; } }
		/// <summary>
		/// "file:page" in hex, as shown in the views ("0001:0000009a" or "1:9a").
		/// </summary>
		public string PageID { get { return m_pageId; } set { m_pageId = value; } }
		/// <summary>
		/// Decimal slot number; empty matches every slot of the page.
		/// </summary>
		public string SlotID { get { return m_slotId; } set { m_slotId = value; } }

		public bool CheckCommands { get { return m_checkCommands; } set { m_checkCommands = value; } }
		public LogCommandType[] Commands { get { return m_commands; } set { m_commands = value; } }

		public bool CheckOperations { get { return m_checkOperations; } set { m_checkOperations = value; } }
		public LogOperation[] Operations { get { return m_operations; } set { m_operations = value; } }

		public bool CheckLogins { get { return m_checkLogins; } set { m_checkLogins = value; } }
		public string[] Logins { get { return m_logins; } set { m_logins = value; } }

		public bool CheckSpids { get { return m_checkSpids; } set { m_checkSpids = value; } }
		public int[] Spids { get { return m_spids; } set { m_spids = value; } }

		/// <summary>
		/// Database users the transactions were made through.
		/// </summary>
		public bool CheckUsers { get { return m_checkUsers; } set { m_checkUsers = value; } }
		public string[] Users { get { return m_users; } set { m_users = value; } }

		public bool CheckHosts { get { return m_checkHosts; } set { m_checkHosts = value; } }
		public string[] Hosts { get { return m_hosts; } set { m_hosts = value; } }

		public bool CheckApplications { get { return m_checkApplications; } set { m_checkApplications = value; } }
		public string[] Applications { get { return m_applications; } set { m_applications = value; } }

		public bool IsClear
		{
			get
			{
				return !(m_checkDates || m_checkTransaction || m_checkLsn || m_checkTables || m_checkPages ||
					m_checkCommands || m_checkOperations || m_checkLogins || m_checkSpids || m_checkUsers ||
					m_checkHosts || m_checkApplications);
			}
		}

		/// <summary>
		/// Turns every section off and empties its values; the mode is kept.
		/// </summary>
		public void Clear()
		{
			m_checkDates = m_checkTransaction = m_checkLsn = m_checkTables = m_checkPages = false;
			m_checkCommands = m_checkOperations = m_checkLogins = m_checkSpids = false;
			m_checkUsers = m_checkHosts = m_checkApplications = false;
			m_dateBeg = DateTime.MinValue;
			m_dateEnd = DateTime.MaxValue;
			m_transactionId = m_pageId = m_slotId = string.Empty;
			m_lsnBeg = m_lsnEnd = null;
			m_tables = m_logins = m_users = m_hosts = m_applications = new string[0];
			m_commands = new LogCommandType[0];
			m_operations = new LogOperation[0];
			m_spids = new int[0];
		}

		public bool IsInFilter(LogRecord value)
		{
			if (m_checkCommands && Array.IndexOf(m_commands, value.CommandType) < 0)
				return false;
			string name = value.ObjectName;
			if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value.Owner))
				name = value.Owner + '.' + name;
			return test(value.CurrentDate, value.CurrentLSN, value.TransactionID, value.Transaction, name, value);
		}

		public bool IsInFilter(LogCommand value)
		{
			if (m_checkCommands && Array.IndexOf(m_commands, value.CommandType) < 0)
				return false;
			return test(value.CurrentDate, value.CurrentKey, value.TransactionID, value.Transaction, value.ObjectName,
				(m_checkPages || m_checkOperations) ? value.Record : null);
		}

		/// <summary>
		/// Lists the active sections with their values, for the activity log.
		/// </summary>
		public string GetInfo()
		{
			StringBuilder info = new StringBuilder(m_mode.ToString());
			if (m_checkDates)
				info.AppendFormat("; Dates {0} - {1}", m_dateBeg, m_dateEnd);
			if (m_checkTransaction)
				info.AppendFormat("; Transaction {0}", m_transactionId);
			if (m_checkLsn)
				info.AppendFormat("; LSN {0} - {1}", m_lsnBeg, m_lsnEnd);
			if (m_checkTables)
				info.AppendFormat("; Tables {0}", string.Join(",", m_tables));
			if (m_checkPages)
				info.AppendFormat("; Page {0} slot {1}", m_pageId, m_slotId);
			if (m_checkCommands)
				info.AppendFormat("; Commands {0}", join(m_commands));
			if (m_checkOperations)
				info.AppendFormat("; Operations {0}", join(m_operations));
			if (m_checkLogins)
				info.AppendFormat("; Logins {0}", string.Join(",", m_logins));
			if (m_checkSpids)
				info.AppendFormat("; SPIDs {0}", join(m_spids));
			if (m_checkUsers)
				info.AppendFormat("; Users {0}", string.Join(",", m_users));
			if (m_checkHosts)
				info.AppendFormat("; Hosts {0}", string.Join(",", m_hosts));
			if (m_checkApplications)
				info.AppendFormat("; Applications {0}", string.Join(",", m_applications));
			return info.ToString();
		}

		public override string ToString()
		{
			return GetInfo();
		}

		/// <summary>
		/// The sections shared by records and commands; record is needed only for the page and
		/// operation sections and may be null otherwise.
		/// </summary>
		private bool test(DateTime date, LogLSN lsn, SQLXDES transactionId, LogTransaction transaction, string objectName, LogRecord record)
		{
			if (m_checkDates && (date < m_dateBeg || date > m_dateEnd))
				return false;
			if (m_checkLsn && (lsn == null || (m_lsnBeg != null && lsn.CompareTo(m_lsnBeg) < 0) || (m_lsnEnd != null && lsn.CompareTo(m_lsnEnd) > 0)))
				return false;
			if (m_checkTransaction && (transactionId == null || !sameId(m_transactionId, transactionId.ToString())))
				return false;
			if (m_checkTables && !contains(m_tables, objectName))
				return false;
			if (m_checkOperations && (record == null || Array.IndexOf(m_operations, record.Operation) < 0))
				return false;
			if (m_checkPages)
			{
				if (record == null || !sameId(m_pageId, record.PageID.ToString()))
					return false;
				if (m_slotId.Trim().Length > 0 && m_slotId.Trim() != record.SlotID.ToString(CultureInfo.InvariantCulture))
					return false;
			}
			if (m_checkSpids && (transaction == null || Array.IndexOf(m_spids, transaction.SPID) < 0))
				return false;
			if (m_checkUsers && (transaction == null || !contains(m_users, transaction.DbUser)))
				return false;
			if (m_checkLogins || m_checkHosts || m_checkApplications)
			{
				SPIDRecord spid = transaction == null ? null : transaction.SPIDInfo;
				if (spid == null)
					return false;
				if (m_checkLogins && !contains(m_logins, spid.SQLLogin))
					return false;
				if (m_checkHosts && !contains(m_hosts, spid.Host))
					return false;
				if (m_checkApplications && !contains(m_applications, spid.Application))
					return false;
			}
			return true;
		}

		private static bool contains(string[] list, string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			foreach (string item in list)
				if (string.Compare(item, value, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			return false;
		}

		/// <summary>
		/// Compares ids of hex parts separated by ':' part by part, so "1:9a" equals
		/// "0001:0000009a"; text that is not such an id must match exactly.
		/// </summary>
		private static bool sameId(string text, string value)
		{
			string[] a = text.Trim().Split(':');
			string[] b = value.Split(':');
			if (a.Length == b.Length)
			{
				int i = 0;
				for (ulong x, y; i < a.Length; i++)
				{
					if (!ulong.TryParse(a[i].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out x) ||
						!ulong.TryParse(b[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out y) || x != y)
						break;
				}
				if (i == a.Length)
					return true;
			}
			return string.Compare(text.Trim(), value, StringComparison.OrdinalIgnoreCase) == 0;
		}

		private static string join(Array values)
		{
			StringBuilder text = new StringBuilder();
			foreach (object value in values)
				text.Append(text.Length == 0 ? "" : ",").Append(value);
			return text.ToString();
		}
	}
}
