/*
 * Checks, installs, removes and reinstalls the server-side extended stored procedures on one SQL
 * Server instance, and records the outcome as a status and version pair. CheckStatus must run
 * before Install, Uninstall or Repair, because each of them tests the recorded status, and setting
 * a new connection resets it to Unknown. Install and Repair can first require a Full result from
 * CheckLiteSpeedServerLicense. They then hand the file and registration work to a MoveEngine and
 * refresh the status with CheckStatus whether or not that work succeeded.
 */
#region Using directives
using System;
using System.Data;
using System.Data.SqlClient;
using System.Management;

using Quest.LogReader.SqlServer.PL;
using Quest.Windows.Utils.Logger;
#endregion

namespace Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard
{
	/// <summary>
	/// Installation of server components
	/// </summary>
	public class InstallEngine
	{
		private ConnectParams m_connection;
		private string m_version = string.Empty;
		private AgentStatus m_status;
		/// <summary>
		/// Exception from the last failed CheckStatus. It is not cleared on success, so
		/// AgentStatusErrorException hands it out only while the status is Error.
		/// </summary>
		private Exception m_statusErrorException;

		#region constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">Connection parameters</param>
		public InstallEngine( ConnectParams connection )
		{
			Connection = connection;
		}

		#endregion
		
		#region Properties

		public ConnectParams Connection
		{
			// Both accessors clone, so callers never hold the engine's own copy, and changes they
			// make to a returned object do not reach it.
			get { return (ConnectParams)m_connection.Clone(); }
			set 
			{ 
				m_connection = (ConnectParams)value.Clone();
				// New connection details invalidate the known state, and Install, Uninstall and
				// Repair all reject Unknown, so CheckStatus must run again first.
				m_status = AgentStatus.Unknown;
				m_version = string.Empty;
			}
		}

		public AgentStatus Status
		{
			get { return m_status; }
		}

		public Exception AgentStatusErrorException
		{
			get 
			{
				if ( m_status == AgentStatus.Error )
				{
					return m_statusErrorException;
				}
				return null;
			}
		}

		public string Version
		{
			get { return m_version; }
		}
		
		#endregion
		
		#region license
		
		/// <summary>
		/// Reads license rows from the server and reduces them to NotLicensed, Expired or Full. A
		/// failure to open the connection or to run a script propagates to the caller as an
		/// exception.
		/// </summary>
		public LicenseStatus CheckLiteSpeedServerLicense()
		{
			bool serverLicensed = false;
			
			DateTime expireDate = DateTime.MaxValue;
			DateTime serverDate = DateTime.Now;

			// The local SqlConnection named Connection hides the Connection property inside this
			// block.
			using( SqlConnection Connection = new SqlConnection( m_connection.GetConnectionString() ) )
			{
				#region Establish the connection to the server
				
				Connection.Open();
				
				#endregion
				try
				{
					bool tempLicensed = false;
					string productVersion = null;
					{
						using( SqlCommand Command = Connection.CreateCommand() )
						{
							Command.CommandText = Script.Scripts.GetScript( "CheckLiteSpeedServerLicense.sql" );

							// get license information
							using( SqlDataReader Reader = Command.ExecuteReader() )
							{
								while ( Reader.Read() )
								{
									// Names are trimmed and lower-cased before matching, so a row
									// named "Product Version " matches the "product version" case.
									string valueName = Reader[ "Name" ].ToString().Trim().ToLower();

									switch ( valueName )
									{
										case "product version":
										case "xpsls.dll":
											{
												// read product version
												productVersion = Reader[ "Value" ].ToString();
												break;
											}
										case "professional edition":
											{
												// read edition license
												tempLicensed |= Convert.ToInt32( Reader[ "Value" ] ) != 0 ? true : false;
												break;
											}
										case "enterprise edition":
											{
												// read edition license
												tempLicensed |= Convert.ToInt32( Reader[ "Value" ] ) != 0 ? true : false;
												break;
											}
									}
								}
							}

							if ( productVersion != null && int.Parse( productVersion.Split( new char[] { '.' } )[ 0 ] ) >= 6 )
							{
								Command.CommandText = Script.Scripts.GetScript( "CheckLiteSpeedServerLicense60.sql" );

								// get license information
								using( SqlDataReader Reader = Command.ExecuteReader() )
								{
									while ( Reader.Read() )
									{
										// Any row whose edition is Enterprise marks the server
										// licensed. For the expiry date, the last row with a
										// parsable date wins.
										if ( Reader[ "Edition" ].ToString().Equals( "Enterprise", StringComparison.InvariantCultureIgnoreCase ) )
											serverLicensed = true;
										
										object date = Reader[ "Expire Date" ];
										DateTime dtDate;

										if ( date != null && !( date is DBNull ) && DateTime.TryParse(date.ToString(), out dtDate) )
										{	
											expireDate = dtDate;
										}
									}
								}
								// LiteSpeed server date	
								Command.CommandText = "SELECT GETDATE()";
								
								// The expiry date is compared with the server's own clock, so the
								// client's clock does not affect the result. If no DateTime comes
								// back, the local time read at the start stays in use.
								using( SqlDataReader Reader = Command.ExecuteReader() )
								{
									if ( Reader.Read() )
									{
										// get date from remote server
										object date = Reader[ 0 ];
										
										if ( date is DateTime )
										{
											serverDate = ( DateTime ) date;
										}
									}
                }
							}
              else
              {
                // On this path no expiry is read: expireDate stays at DateTime.MaxValue, so the
                // result can only be Full or NotLicensed.
                serverLicensed = tempLicensed;
              }
						}
					}	// end using
            // validate license
					if ( !serverLicensed )
						return LicenseStatus.NotLicensed;

					// Only the date parts are compared. A license expiring today still returns
					// Full and turns Expired from the next day.
					if ( serverDate.Date > expireDate.Date )
						return LicenseStatus.Expired;

					return LicenseStatus.Full;					
				}
				finally
				{
					#region dispose connection

					Connection.Close();
					
					#endregion
				}
			}
		}

		#endregion

		/// <summary>
		/// Check agent installation
		/// </summary>
		public void CheckStatus()
		{
			// Status and version are reset first. A failure to open the connection happens outside
			// the try, so it leaves the status Unknown and lets the exception reach the caller.
			m_status = AgentStatus.Unknown;
			m_version = string.Empty;

			using (SqlConnection Connection = new SqlConnection(m_connection.GetConnectionString()))
			{
				Connection.Open();

				try
				{
					SqlCommand Command = Connection.CreateCommand();

					Command.CommandText = "SELECT id = object_id('master..xp_qlr_version')";
					
					object id_xp_qlr_version = Command.ExecuteScalar();
					
					// object_id yields NULL, read here as DBNull, when xp_qlr_version is not
					// registered in master; that case alone gives Uninstalled.
					if ( id_xp_qlr_version != DBNull.Value )
					{
						Command.CommandText = "EXEC master..xp_qlr_version";

						using (SqlDataReader Reader = Command.ExecuteReader())
						{
							while (Reader.Read())
							{
								// extended procedure returns version in separated row's, we need row with Version
								if ( Reader[ "Name" ].ToString().Trim() == "Version" )
								{
									m_version = Reader[ "Value" ].ToString().Trim();
									break;
								}
							}
						}

						// Installed is set even when no Version row is found, in which case the
						// version stays empty.
						m_status = AgentStatus.Installed;
					}
					else
					{
						m_status = AgentStatus.Uninstalled;
					}
				}
				catch ( Exception e )
				{
					// Failures after the connection opens are logged and recorded on the engine
					// instead of being thrown.
					m_status = AgentStatus.Error;
					m_statusErrorException = e;
					m_version = string.Empty;

					Settings.WriteLog( e, false );
				}
			}
		}

		#region Install/Uninstall
		
		public void Install()
		{
			Install( string.Empty, string.Empty );
		}

		public void Install( string userName, string password )
		{
			// Only the Uninstalled state is accepted, so CheckStatus must already have run and
			// found no registered procedure.
			if (m_status != AgentStatus.Uninstalled)
			{
				throw new Exception("Invalid status for operation.");
			}

      // When the settings ask for it, the license must come back Full before any file is moved.
      // NotLicensed and Expired throw with a localized message naming the server.
      if ( Settings.CheckLiteSpeedServerLicense )
      {
        LicenseStatus status = CheckLiteSpeedServerLicense();

        switch ( status )
        {
          case LicenseStatus.Full:
            break;
          case LicenseStatus.NotLicensed:
            throw new Exception(Settings.GetString("Error_ServerIsNotLicensed", m_connection.Server));
          case LicenseStatus.Expired:
            throw new Exception(Settings.GetString("Error_ServerLicenseExpired", m_connection.Server));
        }
      }

			try 
			{
				MoveEngine engine = new MoveEngine( m_connection );
				
				engine.Install( userName, password );
			}
			finally
			{
				#region Update status
				// The status is refreshed whether or not the install succeeded. A failure of the
				// refresh itself is ignored, so the install's own exception, if any, is the one
				// that propagates.
				try
				{
					CheckStatus();
				}
				catch
				{}
				#endregion
			}
		}

		public void Uninstall()
		{
			Uninstall( string.Empty, string.Empty );
		}

		public void Uninstall( string userName, string password )
		{
			// Allowed only from Installed or Error; Unknown and Uninstalled throw.
			if ( m_status == AgentStatus.Uninstalled || m_status == AgentStatus.Unknown )
			{
				throw new Exception("Invalid status for operation.");
			}
			
			try
			{
				MoveEngine engine = new MoveEngine( m_connection );
				
				engine.UnInstall();
			}
			finally
			{
				#region Update status
				try
				{
					CheckStatus();
				}
				catch
				{}
				#endregion
			}
		}

		public void Repair()
		{
			Repair( string.Empty, string.Empty );
		}

		public void Repair( string userName, string password )
		{
			// Repair follows the same state rule as Uninstall and the same license rule as
			// Install.
			if ( m_status == AgentStatus.Uninstalled || m_status == AgentStatus.Unknown )
			{
				throw new Exception("Invalid status for operation.");
			}

      if ( Settings.CheckLiteSpeedServerLicense )
      {
        LicenseStatus status = CheckLiteSpeedServerLicense();

        switch ( status )
        {
          case LicenseStatus.Full:
            break;
          case LicenseStatus.NotLicensed:
            throw new Exception(Settings.GetString("Error_ServerIsNotLicensed", m_connection.Server));
          case LicenseStatus.Expired:
            throw new Exception(Settings.GetString("Error_ServerLicenseExpired", m_connection.Server));
        }
      }
      
      try
			{
        MoveEngine engine = new MoveEngine( m_connection );
				
				// One MoveEngine removes the procedures and DLL, then installs them again. If
				// UnInstall throws, Install is not attempted, and the finally block still
				// refreshes the status.
				engine.UnInstall();
        engine.Install( userName, password );
			}
			finally
			{
				#region Update status
				try
				{
					CheckStatus();
				}
				catch
				{}
				#endregion
			}
		}

		#endregion
		
		#region AgentStatus

		/// <summary>
		/// The status is Unknown until CheckStatus runs and again after any Connection change.
		/// Error means CheckStatus caught an exception after connecting.
		/// </summary>
		public enum AgentStatus
		{
			Unknown,
			Installed,
			Uninstalled,
			Error
		}
		#endregion

		#region LicenseStatus

		public enum LicenseStatus
		{
			Full,
			NotLicensed,
			Expired,
			/// <summary>Same as Full: the check passed.</summary>
			Valid = Full
		}

		/// <summary>
		/// The status that lets the agent work; CheckLiteSpeedServerLicense returns it only for a
		/// licensed, unexpired server.
		/// </summary>
		public static class LSLicenseStatus
		{
			public const LicenseStatus LicenseOK = LicenseStatus.Full;
		}
		
		#endregion
	}
}
