/*
 * Holds the choices gathered across the log-loading wizard pages: one log reader created with the
 * object, the chosen load mode, and parameter sets for online, offline and backup loading. Each
 * parameter set is created on first read, and that same instance is returned afterwards, so every
 * page edits a shared object.
 */
#region Using directives

using Quest.LogReader.SqlServer.PL;
#endregion

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Wizard properties
	/// </summary>
	public class WizardProperties
	{
		private LogReaderSQL m_reader = new LogReaderSQL();
		private LogLoadMode m_type;
		private OnlineParameters m_online;
		private OfflineParameters m_offline;
		private BackupParameters m_backup;

		#region Properties

		public LogReaderSQL LogReader
		{
			get { return m_reader; }
		}
		
		public LogLoadMode LoadMode
		{
			get { return m_type; }
			set { m_type = value;}
		}
		
		public OnlineParameters Online
		{
			get 
			{
				if( m_online == null )
				{
					m_online = new OnlineParameters();
				}
				return m_online; 
			}
		}
		
		public OfflineParameters Offline
		{
			get 
			{
				if( m_offline == null )
				{
					m_offline = new OfflineParameters();
				}
				return m_offline; 
			}
		}
				
		public BackupParameters Backup
		{
			get 
			{
				if ( m_backup == null )
				{
					m_backup = new BackupParameters();
				}
				return m_backup; 
			}
		}

		#endregion
	}
}
