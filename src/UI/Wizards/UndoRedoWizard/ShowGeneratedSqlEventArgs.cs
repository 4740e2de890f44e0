/*
 * Carries a generated SQL script and the connection it is meant for to ShowGeneratedSql handlers.
 */
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class ShowGeneratedSqlEventArgs
	{
		private string m_script = string.Empty;
		private ConnectParams m_connection;

		public ShowGeneratedSqlEventArgs(string script,ConnectParams connection)
		{
			m_script = script;
			// Keeps a new ConnectParams built from the argument, not the caller's object itself.
			m_connection = new ConnectParams(connection);
		}                              

		public string Script
		{
			get {return m_script;}
		}

		public ConnectParams Connection
		{
			get {return m_connection;}
		}
	}
}
