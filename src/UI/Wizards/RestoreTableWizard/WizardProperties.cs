/*
 * Holds state shared by the restore wizard's steps: the log reader, a copy of its connection
 * parameters, the chosen record index, a new name and two counts.
 */
using System.Data;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Dialogs;
using DataTable = System.Data.DataTable;
using DataSet = System.Data.DataSet;
using System.Data.SqlClient;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	public class WizardProperties
	{
		public WizardProperties(LogReaderSQL reader)
		{
			m_reader = reader;
      // With no reader or no reader parameters, a default parameter set is used.
      if (m_reader != null && m_reader.ConnectParams != null)
        m_connParams = new ConnectParams(m_reader.ConnectParams);
      else
        m_connParams = new ConnectParams();
		}

    private LogReaderSQL m_reader;
    public LogReaderSQL Reader { get { return m_reader; } }

    private ConnectParams m_connParams;
    public ConnectParams ConnectParams { get { return m_connParams; } }

    /// <summary>
    /// Stays 0 until a step stores a pick.
    /// </summary>
    private long m_recordIndex;
    public long RecordIndex { get { return m_recordIndex; } set { m_recordIndex = value; } }

    private string m_newName = string.Empty;
    public string NewName { get { return m_newName; } set { m_newName = value; } }

    private int m_restoreRowCount;
    public int RestoreRowCount { get { return m_restoreRowCount; } set { m_restoreRowCount = value; } }

    private int m_lostPageCount;
    public int LostPageCount { get { return m_lostPageCount; } set { m_lostPageCount = value; } }
  }
}
