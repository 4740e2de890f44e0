/*
 * Copies the extended stored procedure DLL onto a SQL Server machine and registers or removes its
 * procedures, doing all file work through T-SQL on an open connection. Install and UnInstall each
 * open their own connection in master and read the server's major version. On version 9 or later
 * they switch on the server options the work needs, and a finally block switches back off any
 * option that was off before. Files are written by resource scripts that carry the bytes as SQL
 * literals, and are deleted or probed through xp_cmdshell. When a user name is given, the DLL is
 * staged in the server's temp directory instead, and an embedded installer, patched with the paths
 * and logon, copies it into Binn.
 */
#region Using directives
using System;
using System.Security.Permissions;
using System.IO;
using System.Data;
using System.Text;
using System.Data.SqlClient;

using Quest.LogReader.SqlServer.PL;
using DataReader = Quest.DatabaseReader.SqlServer.PL.DataReader;
using Quest.Windows.Utils.Logger;

#endregion
namespace Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard
{
	/// <summary>
	/// Move engine
	/// </summary>
	internal class MoveEngine
	{
		/// <summary>
		/// Connection parameters, as passed in, used for every connection this engine opens.
		/// </summary>
		private ConnectParams m_par;
		/// <summary>
		/// Logon for the staged copy, set by Install and read by moveDll. An empty name means the
		/// DLL is written straight into Binn over the SQL connection.
		/// </summary>
		private string m_userName = string.Empty;
		private string m_password = string.Empty;
		
		internal MoveEngine( ConnectParams Par )
		{
			m_par = Par;
		}

		#region Install/Uninstall
		
		public void Install()
		{
			Install( string.Empty, string.Empty );
		}

		/// <summary>
		/// Installs the DLL and registers xp_qlr_version, xp_qlr_logfile, xp_qlr_loginfo and
		/// xp_qlr_logread. Any exception from path lookup, file transfer or registration propagates
		/// after the server options have been restored.
		/// </summary>
		public void Install(string userName, string password)
		{
			Settings.WriteLog( LogSeverityLevel.Information, "Install ServerComponents (Server: " + m_par.Server + ", Logon: " + userName + ")" );
			
			m_userName = userName;
			m_password = password;

			using (SqlConnection connection = new SqlConnection(m_par.GetConnectionString()))
			{
				connection.Open();

				// change db context to current
				SqlCommand command = connection.CreateCommand();
				
				// Makes master the context for the registration scripts run later on this
				// connection.
				command.CommandText = "USE master";
				command.ExecuteNonQuery();

				// detect server version
				int version = getServerVersion( connection );
				
				// detect server platform
				PlatformType platform = getPlatform( connection );

				Settings.WriteLog( LogSeverityLevel.Information, "Server Version: " + version + ", Platform: " + platform );
        
				// check extended stored procedure option
				bool advancedOption = true;
				bool oleAutomationProcedures = true;
				bool xp_cmdshell = true;
				
				// A version of 0, returned when detection fails, skips this block, so options are
				// then neither changed nor restored.
				if ( version >= 9 )
				{
					#region Enable server advanced options

					// Each option's current state is recorded before it is switched on. A read
					// failure counts as off, so that option is turned on here and back off in the
					// finally block. Show advanced option comes first because sp_configure changes
					// the other two only while it is on.
					advancedOption = getServerOption( connection, "show advanced option" );
					if ( !advancedOption )
					{
						setServerOption( connection, "show advanced option", true );
					}
       
					oleAutomationProcedures = getServerOption( connection, "Ole Automation Procedures" );
					if ( !oleAutomationProcedures )
					{
						setServerOption( connection, "Ole Automation Procedures", true );
					} 
					xp_cmdshell = getServerOption( connection, "xp_cmdshell" );
					if ( !xp_cmdshell )
					{
						setServerOption( connection, "xp_cmdshell", true );
					} 
					#endregion
				}

				try
				{
					#region Get Server Paths
					
					// get Server Binn Path
					string serverBinnPath = getServerBinnPath( connection );
					if ( serverBinnPath == string.Empty )
					{
						throw new Exception("Cannot read server Binn directory" );
					}

					// detec server Temp Path, only if need.
					string serverTempPath = string.Empty;
					// The temp directory is needed only for the staged copy under a user name.
					// Resolving it runs xp_cmdshell, which the block above enabled on version 9 or
					// later.
					if ( m_userName != string.Empty )
					{
						serverTempPath = getServerTempPath( connection );
						if ( serverTempPath == string.Empty )
						{
							throw new Exception("Cannot read server Temp directory" );
						}
					}
					Settings.WriteLog( LogSeverityLevel.Information, "Binn Path: " + serverBinnPath + ", Temp Path: " + serverTempPath );

					#endregion
					
					#region install dll

					// start to install DLL
					string dllName = Settings.ExtendedStoredProcedureDll;
					
					// The local source file depends on the detected platform, while the name
					// written on the server is always ExtendedStoredProcedureDll.
					moveDll( connection, Settings.GetExtendedStoredProcedurePath( platform ), serverTempPath, serverBinnPath, dllName );
					
					// register extended stored procedures
					registerProcedure( connection, "xp_qlr_version", serverBinnPath + "\\" + dllName );
					registerProcedure( connection, "xp_qlr_logfile", serverBinnPath + "\\" + dllName );
					registerProcedure( connection, "xp_qlr_loginfo", serverBinnPath + "\\" + dllName );
					registerProcedure( connection, "xp_qlr_logread", serverBinnPath + "\\" + dllName );

					#endregion
				}
				finally 
				{
					#region return server options to the previous state
					// Options are turned off in reverse order, with show advanced option last,
					// because the other two can only change while it is on. Only options that were
					// off before are touched.
					if ( version >= 9 )
					{
						if ( !oleAutomationProcedures )
						{
							setServerOption( connection, "Ole Automation Procedures", false );
						}
						
						if ( !xp_cmdshell )
						{
							setServerOption( connection, "xp_cmdshell", false );
						}

						if ( !advancedOption )
						{
							setServerOption( connection, "show advanced option", false );
						}
					} 
					#endregion
				}
			}
		}

		/// <summary>
		/// Unregisters the four procedures, then unloads and deletes the DLL. Only the deletion
		/// needs xp_cmdshell, so just that option and show advanced option are toggled here.
		/// </summary>
		public void UnInstall()
		{
			Settings.WriteLog( LogSeverityLevel.Information, "Uninstall ServerComponents (Server: " + m_par.Server + ")" );
			
			using (SqlConnection connection = new SqlConnection(m_par.GetConnectionString()))
			{
				connection.Open();
				
				// change db context to current
				SqlCommand command = connection.CreateCommand();
				
				command.CommandText = "USE master";
				command.ExecuteNonQuery();
				
				// detect server version
				int version = getServerVersion( connection );
				
				Settings.WriteLog( LogSeverityLevel.Information, "Server Version: " + version );
				
				// check extended stored procedure option
				bool advancedOption = true;
				bool xp_cmdshell = true;
				
				if ( version >= 9 )
				{
					advancedOption = getServerOption( connection, "show advanced option" );
					if ( !advancedOption )
					{
						setServerOption( connection, "show advanced option", true );
					}
					
					xp_cmdshell = getServerOption( connection, "xp_cmdshell" );
					if ( !xp_cmdshell )
					{
						setServerOption( connection, "xp_cmdshell", true );
					}
				}
				
				try
				{
					// unregister extended stored procedures
					unregisterProcedure( connection, "xp_qlr_version" );
					unregisterProcedure( connection, "xp_qlr_logfile" );
					unregisterProcedure( connection, "xp_qlr_loginfo" );
					unregisterProcedure( connection, "xp_qlr_logread" );

					string serverBinnPath;
					// Version 9 or later reads SQLBinRoot first and falls back to SQLPath plus
					// \Binn; older servers use SQLPath plus \Binn directly.
					if ( version >= 9 )
					{
						serverBinnPath = getServerBinnPath_v9( connection );
					}
					else
					{
						serverBinnPath = getServerBinnPath( connection );
					}

					// remove dll
					if ( serverBinnPath != string.Empty )
					{
						serverBinnPath += "\\" + Settings.ExtendedStoredProcedureDll;
						
						removeDll( connection, serverBinnPath ); 
					}
				}
				finally
				{
					// return server options to the previous state
					if ( version >= 9 )
					{
						if ( !xp_cmdshell )
						{
							setServerOption( connection, "xp_cmdshell", false );
						}
						
						if ( !advancedOption )
						{
							setServerOption( connection, "show advanced option", false );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the major part of ProductVersion; for example, "10.50.1600.1" splits on dots to
		/// 10. Any failure or a missing row is logged and gives 0, which every caller treats as
		/// older than 9.
		/// </summary>
		private int getServerVersion( SqlConnection connection )
		{
			int version = 0;
			
			SqlCommand command = connection.CreateCommand();
			command.CommandText = "EXEC xp_msver N'ProductVersion'";
			
			try
			{
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ( reader.Read() )
					{
						string[] words = reader["character_value"].ToString().Split( new char[]{'.'} );

						if ( words.Length > 0 )
						{
							version = int.Parse(words[0]);
						}
					}
					else
					{
						Settings.WriteLog( LogSeverityLevel.Error, "Cannot detect server version (Server: " + connection.DataSource + "): Property 'ProductVersion' not found" );
					}
				}
			}
			catch ( Exception ex )
			{
				Settings.WriteLog( LogSeverityLevel.Error, "Cannot detect server version (Server: " + connection.DataSource + "): " + ex.Message );
			}

			return version;
		}

		/// <summary>
		/// Defaults to X86 when the row is missing or the query fails. The upper-cased value is
		/// matched by its ending. IA64 is tested first because it also ends in 64; any other value
		/// ending in 64, such as AMD64, gives X64.
		/// </summary>
		private PlatformType getPlatform( SqlConnection connection )
		{
			PlatformType platform = PlatformType.X86;
			SqlCommand command = connection.CreateCommand();

			try
			{
				command.CommandText = "EXEC xp_msver 'Platform'";
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ( reader.Read() )
					{
						string data = reader[ "Character_Value" ].ToString().Trim().ToUpper();

						if ( data.EndsWith( "IA64" ) ) 
						{
							platform = PlatformType.IA64;
						}
						else if ( data.EndsWith( "64" ) )
						{
							platform = PlatformType.X64;
						}
						else
						{
							platform = PlatformType.X86;
						}
					}
					else
					{
						Settings.WriteLog( LogSeverityLevel.Error, "Cannot detect server platform (Server: " + connection.DataSource + "): Property 'Platform' not found" );
					}
				}
			}
			catch ( Exception ex ) 
			{
				Settings.WriteLog( LogSeverityLevel.Error, "Cannot detect server platform (Server: " + connection.DataSource + "): " + ex.Message );
			}

			return platform;
		}

		/// <summary>
		/// Reads run_value, the value currently in effect, for one sp_configure option. A value of
		/// 1 gives true; any other value, no row, or any error gives false.
		/// </summary>
		private bool getServerOption( SqlConnection connection, string option )
		{
			bool val = false;

			SqlCommand command = connection.CreateCommand();
			
			try
			{
				command.CommandText = "EXEC master..sp_configure @option";
				command.Parameters.AddWithValue( "@option", option );
				using ( SqlDataReader reader = command.ExecuteReader() )
				{
					if ( reader.Read() )
					{
						val = int.Parse( reader[ "run_value" ].ToString() ) == 1 ? true:false;
					}
				}
			}
			catch {}

			return val;
		}

		/// <summary>
		/// Sets server configuration option
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="option"></param>
		/// <param name="value"></param>
		private void setServerOption( SqlConnection connection, string option, bool value )
		{
			// Writes the option with sp_configure and then runs RECONFIGURE WITH OVERRIDE so the
			// new value takes effect at once. Parameters are cleared first because the second
			// statement takes none. Errors are swallowed, so a failed change surfaces only when a
			// later step needs the option.
			SqlCommand command = connection.CreateCommand();
			
			try
			{
				Settings.WriteLog( LogSeverityLevel.Information, "Set Server Option (Server: " + connection.DataSource + ", '" + option + "' = " + value + ")");

				command.CommandText = "EXEC master..sp_configure @option, @value";
				command.Parameters.AddWithValue( "@option", option );
				command.Parameters.AddWithValue( "@value", value ? 1 : 0 );
				command.ExecuteNonQuery();
				
				command.Parameters.Clear();
				command.CommandText = "RECONFIGURE WITH OVERRIDE";
				command.ExecuteNonQuery();
			}
			catch {}
		}

		/// <summary>
		/// Reads this instance's SQLPath setup value through xp_instance_regread and appends \Binn;
		/// throws when the registry call returns no row.
		/// </summary>
		private string getServerBinnPath( SqlConnection connection )
		{
			string binnPath = string.Empty;
			System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
			command.CommandText = "EXEC xp_instance_regread N'HKEY_LOCAL_MACHINE', N'SOFTWARE\\Microsoft\\MSSQLServer\\Setup', N'SQLPath'";
			using (SqlDataReader reader = command.ExecuteReader())
			{
				if ( reader.Read() )
				{
					binnPath = reader["Data"].ToString().Trim();
					binnPath += "\\Binn";
				}
				else
				{
					throw new Exception("Cannot read server Binn directory" );
				}
			}

			return binnPath;
		}

		/// <summary>
		/// Prefers SQLBinRoot, which is used as the Binn directory without appending anything, and
		/// falls back to getServerBinnPath when no row comes back.
		/// </summary>
		private string getServerBinnPath_v9( SqlConnection connection )
		{
			string binnPath = string.Empty;
			SqlCommand command = connection.CreateCommand();

			command.CommandText = "EXEC xp_instance_regread N'HKEY_LOCAL_MACHINE', N'SOFTWARE\\Microsoft\\MSSQLServer\\Setup', N'SQLBinRoot'";
			bool found = false;
			using (SqlDataReader reader = command.ExecuteReader())
			{
				if ( reader.Read() )
				{
					binnPath = reader["Data"].ToString().Trim();
					found = true;
				}
			}

			if ( !found )
			{
				binnPath = getServerBinnPath( connection );
			}

			return binnPath;
		}

		/// <summary>
		/// Tries the Temp value under the Environment key of HKEY_CURRENT_USER as read by the
		/// server, expanding and checking it through resolvePath. It then falls back to expanding
		/// %TEMP% in the server's shell, and throws if neither yields an existing directory.
		/// </summary>
		private string getServerTempPath( SqlConnection connection )
		{ 
			string tempPath = string.Empty;
			SqlCommand command = connection.CreateCommand();
	
			#region get Temp from Registry
			
			command.CommandText = "EXEC xp_instance_regread N'HKEY_CURRENT_USER', N'Environment', N'Temp'";
			using ( SqlDataReader reader = command.ExecuteReader() )
			{
				if ( reader.Read() )
				{
					tempPath = reader[ "Data" ].ToString().Trim();
				}
			}

			#endregion

			if ( tempPath != string.Empty )
			{
				tempPath = resolvePath( connection, tempPath );
			}

			#region get User Temp from Environment

			if ( tempPath == string.Empty )
			{
				tempPath = resolvePath( connection, "%TEMP%" );
			} 

			#endregion

			if ( tempPath == string.Empty )
			{
				throw new Exception("Cannot read server Temp directory" );
			}
			
			return tempPath;	
		}

		/// <summary>
		/// Expands environment variables by running echo through xp_cmdshell on the server, so
		/// %TEMP% becomes the server process's temp directory, and keeps the first output line. The
		/// result is kept only if xp_fileexist reports it as a directory. Any failure, missing row
		/// or non-directory returns empty and logs a warning instead of throwing.
		/// </summary>
		private string resolvePath( SqlConnection connection, string path )
		{
			#region resolve path

			try
			{
				SqlCommand command = connection.CreateCommand();

				#region Resolve Path by echo command
				
				command.CommandText = "EXEC xp_cmdshell @command";
				command.Parameters.AddWithValue( "@command", "echo " + path );
				using ( SqlDataReader reader = command.ExecuteReader() )
				{
					if ( reader.Read() )
					{
						path = reader.GetString( 0 ).Trim();
					}
					else 
					{
						Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect path '" + path + "': echo does not respond");
						path = string.Empty;
					}
				} 
				#endregion

				#region Check for Exist of path
				
				if ( path != string.Empty )
				{
					command.Parameters.Clear();
					command.CommandText = "EXEC xp_fileexist @path";
					command.Parameters.AddWithValue( "@path", path );
					using (SqlDataReader reader = command.ExecuteReader())
					{
						if ( reader.Read() )
						{
							if ( Convert.ToInt32(reader["File is a Directory"]) != 1 )
							{
								Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect path '" + path + "': it is not a directory");
								path = string.Empty;
							}
						}
						else
						{
							Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect path '" + path + "': fileexist does not respond");
							path = string.Empty;
						}
					}
				} 
				#endregion
			
				return path;
			}
			catch ( Exception ex ) 
			{
				Settings.WriteLog(LogSeverityLevel.Warning, "Cannot detect path '" + path + "': " + ex.Message);
				return string.Empty;
			}

			#endregion
		}
		
		/// <summary>
		/// install dll in target server
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="SourcePath"></param>
		/// <param name="TempPath"></param>
		/// <param name="TargetPath"></param>
		/// <param name="dllName"></param>
		private void moveDll( SqlConnection connection, string SourcePath, string TempPath, string TargetPath, string dllName )
		{
			// Without a user name, the DLL bytes are read locally and written directly into the
			// target directory over the SQL connection.
			if ( m_userName == string.Empty )
			{
				// Move file as current user
				FileStream fs = File.OpenRead( SourcePath );
				
				try 
				{
					int dataSize = ( int ) fs.Length;
					byte[] data = new byte[ dataSize ];
					
					fs.Read( data, 0, dataSize );
					
					moveFile( connection, data, TargetPath + "\\" + dllName );
				}
				finally
				{
					fs.Close();  
				}
			}
			else
			{
				// Move file as specific user by xp_Install.exe
				FileStream fs = File.OpenRead( SourcePath );
				
				byte[] dllData;
				int dataSize;

				try 
				{
					dataSize = ( int ) fs.Length;
					dllData = new byte[dataSize];
					
					fs.Read( dllData, 0, dataSize );
					
					// The DLL goes to the server temp directory first, and the installer, run
					// there, copies it into the target directory.
					moveFile( connection, dllData, TempPath + "\\" + dllName );
				}
				finally
				{
					fs.Close();  
				}

				string logonUserName = m_userName;
				string logonUserDomain = ".";
				
				// A name such as "CORP\svc" splits into domain CORP and user svc. A name with no
				// backslash, or one starting with a backslash, is used whole with the local domain
				// ".".
				if ( m_userName.IndexOf( "\\" ) > 0 )
				{
					logonUserName = m_userName.Substring( m_userName.IndexOf( "\\" ) + 1 );
					logonUserDomain = m_userName.Substring( 0, m_userName.IndexOf( "\\" ) );
				}
				
				byte[] exeData = getInstallExe();

				// The five placeholders are overwritten inside the installer's bytes before that
				// image is written to the server.
				prepareInstallParam( exeData, "<SOURCE_FILE>", TempPath + "\\" + dllName );
				prepareInstallParam( exeData, "<DEST_FILE>", TargetPath + "\\" + dllName );
				prepareInstallParam( exeData, "<USER_NAME>", logonUserName );
				prepareInstallParam( exeData, "<DOMAIN_NAME>", logonUserDomain );
				prepareInstallParam( exeData, "<PASSWORD>", m_password );

				try
				{
					moveFile( connection, exeData, TempPath + "\\" + installExeName ); 
					
					// executeFile throws, carrying the installer's messages, whenever it does not
					// report success.
					executeFile( connection, TempPath + "\\" + installExeName );
				}
				finally
				{
					// Both temporary files are removed after the executable has run, even when
					// it reports an error.
					removeFile( connection, TempPath + "\\" + installExeName );
					removeFile( connection, TempPath + "\\" + dllName );
				}
			}
		}
		/// <summary>
		/// delete dll from target
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="fileName"></param>
		private void removeDll( SqlConnection connection, string fileName )
		{
			#region detach dll
			
			SqlCommand command = connection.CreateCommand();
			
			try
			{
				// DBCC with the DLL's base name and FREE unloads the library from the server
				// process so its file can be deleted; for example, x.dll gives DBCC x (FREE). A
				// failure is only logged, and the delete is still tried.
				command.CommandText = "DBCC " + Path.GetFileNameWithoutExtension( fileName ) + " (FREE)";
				command.ExecuteNonQuery();
			}
			catch ( Exception ex ) 
			{
				Settings.WriteLog( LogSeverityLevel.Warning, "Cannot detach DLL '" + fileName + "': " + ex.Message );
			}

			#endregion

			removeFile( connection, fileName );
		}
		/// <summary>
		/// delete file on server
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="fileName"></param>
		private void removeFile( SqlConnection connection, string fileName )
		{
			// Deletes through del run by xp_cmdshell, with the name quoted so paths with spaces
			// work. Every error is swallowed, so a leftover file is not reported.
			try
			{
				SqlCommand command = connection.CreateCommand();
				command.CommandText = "EXEC xp_cmdshell @command";
				command.Parameters.AddWithValue( "@command", "del \"" + fileName + "\"" );
				command.ExecuteNonQuery();
			}
			catch {}
		}
		/// <summary>
		/// install file to server
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="data"></param>
		/// <param name="serverPath"></param>
		private void moveFile( SqlConnection connection, byte[] data, string serverPath )
		{
			// Builds a single batch from three resource scripts: the init step, a write step with
			// the whole byte array as an SQL literal in place of <%Data%>, and a save step with
			// the trimmed target path as an SQL string in place of <%FileName%>.
			string script_A = getMoveScript( "MoveScriptInit.sql" );
			string script_B = getMoveScript( "MoveScriptWrite.sql" );
			string script_C = getMoveScript( "MoveScriptSave.sql" );

			StringBuilder sb = new StringBuilder();
			sb.Append( script_A );
			sb.Append( script_B.Replace( "<%Data%>", DataReader.ValueToSqlString( data ) ) );
			sb.Append( script_C.Replace( "<%FileName%>", DataReader.ValueToSqlString( serverPath.Trim() ) ) );
			
			SqlCommand command = connection.CreateCommand();
			command.CommandText = sb.ToString();
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// execute file on server
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="fileName"></param>
		private void executeFile( SqlConnection connection, string fileName )
		{
			// Runs the exec script for the file and reads its result rows. Exactly one row with
			// NULL in the first column means success, and no rows at all also returns normally.
			// Otherwise each non-empty first-column value becomes one line of the thrown
			// exception's message.
			string script = getMoveScript( "MoveScriptExec.sql" );

			SqlCommand command = connection.CreateCommand();
			command.CommandText = script.Replace("<%FileName%>", fileName );
			
			DataTable dataTable = new DataTable();
			SqlDataAdapter dataAdapter = new SqlDataAdapter( command );
			dataAdapter.Fill( dataTable );
			if ( dataTable.Rows.Count > 0 )
			{
				if ( dataTable.Rows[ 0 ][ dataTable.Columns[ 0 ] ] is DBNull && dataTable.Rows.Count == 1)
				{
					// work correctly
					return;
				}
				
				StringBuilder sb = new StringBuilder();

				// error messages
				foreach( DataRow row in dataTable.Rows )
				{
					string msg = row[ dataTable.Columns[ 0 ] ].ToString();
					if ( msg != string.Empty )
						sb.AppendLine( row[ dataTable.Columns[ 0 ] ].ToString() );
				}
			
				throw new Exception( sb.ToString() );
			}
		}

		/// <summary>
		/// return script from resource dll
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private string getMoveScript( string name )
		{
			return Script.Scripts.GetScript( name );
		}
		#endregion
		
		#region Procedures

		/// <summary>
		/// Reads installer executable from resources
		/// </summary>
		/// <returns></returns>
		private byte[] getInstallExe()
		{	
			// The resource name is the default namespace plus the Script folder path plus
			// xp_Install.exe; a missing resource throws a localized error.
			string resName = Settings.DefaultNamespace + ".UI.Wizards.RemoteInstallationWizard.Script." + installExeName;
			
			Stream str = GetType().Assembly.GetManifestResourceStream( resName );
			if ( str == null )
			{
				throw new Exception( Settings.GetString("Error_ResourceNotFound") );
			}

			byte[] data = new byte[ str.Length ];
			str.Read( data, 0, ( int ) str.Length );
			str.Close();
			
			return data;
		}

		/// <summary>
		/// File name of the embedded installer, used both for its manifest resource name and for
		/// its temp copy on the server.
		/// </summary>
		private string installExeName
		{
			get { return "xp_Install.exe"; }
		}
		
		/// <summary>
		/// Searches the bytes for the UTF-16 little-endian form of name and overwrites the first
		/// match in place with value, followed by two zero bytes as a terminator. For example,
		/// "&lt;USER_NAME&gt;" is 11 characters, or 22 bytes. A value "bob" writes 6 bytes at i
		/// through i+5 and zeros at i+6 and i+7, and the rest of the placeholder stays unchanged.
		/// Returns false when name is not found.
		/// </summary>
		private bool prepareInstallParam( byte[] data, string name, string value )
		{
			byte[] nameData = System.Text.Encoding.Unicode.GetBytes( name );

			for ( int i = 0; i < data.Length - nameData.Length - 2; i ++ )
			{
				bool equal = true;

				for ( int idx = 0; idx < nameData.Length; idx ++ )
				{
					if ( data[ i + idx ] != nameData[ idx ] )
					{
						equal = false;
						break;
					}
				}

				if ( equal )
				{
					byte[] valueData = System.Text.Encoding.Unicode.GetBytes( value );

					for ( int idx = 0; idx < valueData.Length; idx ++ )
					{
						data[ i + idx ] = valueData[ idx ];
					}

					data[ i + valueData.Length ] = 0;
					data[ i + valueData.Length + 1 ] = 0;

					return true;
				}
			}

			return false;
		}

		private void registerProcedure( SqlConnection connection, string procedureName, string dllName )
		{
			string script = getMoveScript( "RegisterProcedure.sql" );

			SqlCommand command = connection.CreateCommand();
			// Path.GetFileName strips the directory, so a path ending in \Binn\x.dll puts just
			// x.dll in the <%DLL%> slot.
			command.CommandText = script.Replace( "<%PROCEDURE%>", procedureName ).Replace( "<%DLL%>", Path.GetFileName( dllName ) );
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// remove procedure
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="procedureName"></param>
		private void unregisterProcedure( SqlConnection connection, string procedureName )
		{
			string script = getMoveScript( "UnregisterProcedure.sql" );

			SqlCommand command = connection.CreateCommand();
			// The unregister script needs only the procedure name; it does not touch the DLL file.
			command.CommandText = script.Replace( "<%PROCEDURE%>", procedureName );
			command.ExecuteNonQuery();
		}
		#endregion

		#region Registration of extended stored procedures

		/// <summary>
		/// Puts the DLL name into the {0} format slot of the RegisterEsp script and runs it on a
		/// connection of its own, closed in finally. Install and UnInstall do not call it.
		/// </summary>
		internal void RegisterExtStoredProc()
		{
			string script = getMoveScript("RegisterEsp.sql");
			script = String.Format(script, Settings.ExtendedStoredProcedureDll);

			SqlConnection connection = new SqlConnection(m_par.GetConnectionString());

			try
			{
				connection.Open();

				SqlCommand command = connection.CreateCommand();
				command.CommandText = script;

				command.ExecuteNonQuery();
			}
			finally
			{
				connection.Close();
			}

		}

		#endregion
	}
}
