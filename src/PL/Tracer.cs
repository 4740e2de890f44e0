/*
 * Runs a server-side SQL Server trace through the sp_trace_* system procedures and streams its
 * rows back on a background thread as TracerRecord objects and events. Initialize opens or adopts
 * a control connection, creates the trace, registers columns for the batch, statement and RPC
 * starting and completed events, and filters out the control connection's own session. Start sets
 * the trace running and launches doTrace; Stop halts it and aborts the thread; UnInitialize stops,
 * removes the trace and closes an owned connection. doTrace reads from a second connection and
 * pairs each completed event with its starting record on a per-session stack. Commands on the
 * control connection run under a lock on it.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Collections;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL{
	
	#region Enums

	//Represents SQL Trace Event ID
	public enum TracerEvent{
		/// <summary>
		/// Unknown is not a server event id; doTrace uses it as the source value while no event
		/// marker has been read for the current record.
		/// </summary>
		Unknown					= -1,
		SQL_BatchStarting		= 13,
		SQL_BatchCompleted		= 12,
		SQL_StmtStarting		= 40,
		SQL_StmtCompleted		= 41,
		RPC_Starting			= 11,
		RPC_Completed			= 10,
	}

	//Represents SQL Trace Column ID
	public enum TracerColumn{
		TextData				=  1,
		BinaryData				=  2,
		DatabaseID				=  3,
		TransactionID			=  4,
		Reserved5				=  5,
		NTUserName				=  6,
		NTDomainName			=  7,
		ClientHostName			=  8,
		ClientProcessID			=  9,
		ApplicationName			= 10,
		SQLLoginName			= 11,
		SPID					= 12,
        Duration				= 13,
		StartTime				= 14,
		EndTime					= 15,
        Reads					= 16,
        Writes					= 17,
		CPU						= 18,
		Permissions				= 19,
		Severity				= 20,
		EventSubClass			= 21,
		ObjectID				= 22,
		Success					= 23,
		IndexID					= 24,
		IntegerData				= 25,
		ServerName				= 26,
		EventClass				= 27,
		ObjectType				= 28,
		NestLevel				= 29,
		State					= 30,
		Error					= 31,
		LockMode				= 32,
		ObjectHandle			= 33,
		ObjectName				= 34,
		DatabaseName			= 35,
		Filename				= 36,
		ObjectOwner				= 37,
		TargetRoleName			= 38,
		TargetUserName			= 39,
		DatabaseUserName		= 40,
		LoginSID				= 41,
		TargetLoginName			= 42,
		TargetLoginSID			= 43,
		ColumnPermissions		= 44,
	}

	//Logical operator to use when comparing with SQL Trace column.
	public enum TracerLogicalOperator{
		AND				=   0,
		OR				=   1,
	}

	//Comparison operator to use when comparing with SQL Trace column.
	public enum TracerComparisionOperator{
		Equal			=   0,
		NotEqual		=   1,
		GreaterThan		=   2,
		LessThan		=   3,
		GreaterThanOrEqual	=   4,
		LessThanOrEqual		=   5,
		Like			=   6,
		NotLike			=   7,
	}

	//Action to perform with SQL Trace
	public enum TracerStatus{
		Stop			=   0,
		Start			=   1,
		Remove			=   2,
	}

	#endregion

	#region Tracer class

	//Encapsulates SQL Server Profiler tracing
	public class Tracer{
	
		#region Properties

		//True if tracer has been initialized
		public bool Started{
			// Despite its comment, this reports whether a reader thread is recorded, not whether
			// Initialize ran: an initialized tracer that was never started returns false. Start
			// sets the thread, while Stop or the end of doTrace clears it.
			get{
				return m_tracer != null;
			}
		}

		#endregion

		#region Constructors

		public Tracer(){
		}

		#endregion

		#region Event declaration

		//Event handler signature definition for TracerEventArgs arguments
		public delegate void TracerEventHandler(object sender, TracerEventArgs e);
		//Event handler signature definition for TracerDataArgs arguments
		public delegate void TracerDataHandler(object sender, TracerDataArgs e);

		/// <summary>
		/// Handlers on these events run on the doTrace thread, not on the thread that called Start.
		/// </summary>
		private event TracerEventHandler	e_recordAppend;
		private event TracerEventHandler	e_recordChanged = null;
		private event TracerDataHandler		e_tracerData = null;

		//Raised when new trace row has to be added to grid. (on SQL_BatchStarting, SQL_StmtStarting, RPC_Starting events)
		public event TracerEventHandler RecordAppend{
			add{e_recordAppend += value;}
			remove{e_recordAppend -= value;}
		}
		//Raised when have trace end row and having to edit previous one. (RPC_Completed or SQL_StmtCompleted)
		public event TracerEventHandler RecordChanged{
			add{e_recordChanged += value;}
			remove{e_recordChanged -= value;}
		}
		//Raised on each and every trace column data
		public event TracerDataHandler TracerData{
			add{e_tracerData += value;}
			remove{e_tracerData -= value;}
		}

		//Event raiser
		protected virtual void OnRecordAppend(TracerEventArgs e){
			if(e_recordAppend!=null)
				e_recordAppend(this,e);
		}
		//Event raiser
		protected virtual void OnRecordChanged(TracerEventArgs e){
			if(e_recordChanged!=null)
				e_recordChanged(this,e);
		}
		//Event raiser
		protected virtual void OnTracerData(TracerDataArgs e){
			if(e_tracerData!=null)
				e_tracerData(this,e);
		}

		#endregion

		#region Private members

		/// <summary>
		/// When true, the connection belongs to the caller, so UnInitialize leaves it open.
		/// </summary>
		private bool						m_externConnection = false;
		/// <summary>
		/// Non-null exactly while the tracer is initialized. Start, Stop and UnInitialize test it,
		/// and commands sent on it are run inside lock(m_connection).
		/// </summary>
		private SqlConnection				m_connection = null;
		private ConnectParams				m_connParams = null;
		/// <summary>
		/// The server-assigned trace id from sp_trace_create, or 0 when no trace exists. doTrace
		/// reads it to fetch data.
		/// </summary>
		private int							m_traceid = 0;
		/// <summary>
		/// Session id of the control connection; the trace filter excludes events from this
		/// session.
		/// </summary>
		private int							m_spid = -1;
		/// <summary>
		/// Result of DB_ID for the configured database, or 0 when no database name was given.
		/// </summary>
		private int							m_dbid = -1;
		private Thread						m_tracer = null;
		#endregion

		#region Methods

		//Initialize tracer with given connection string
		public void Initialize(ConnectParams connectParams){
			Initialize(connectParams,null);
		}
		//Initialize tracer with given connection string and connection
		public void Initialize(ConnectParams connectParams, SqlConnection connection){
			// Calling UnInitialize first releases any earlier trace and connection, so Initialize
			// can be called again on the same instance.
			UnInitialize();
			try{
				m_connParams = connectParams;
				if(connection==null){
					//Create connection (own)
					m_externConnection = false;
					m_connection = new SqlConnection(m_connParams.GetConnectionString());
					m_connection.Open();
				}else{
					//Use external connection
					m_externConnection = true;
					m_connection = connection;
					// An external connection that is already open is used as is; only a closed one
					// is opened here.
					if(m_connection.State==ConnectionState.Closed)
						m_connection.Open();
				}
				lock(m_connection){
					//prepare command to get spid
					SqlCommand cmd = m_connection.CreateCommand();
					SqlDataAdapter adp = new SqlDataAdapter();
					adp.SelectCommand = cmd;
					cmd.CommandText = "SELECT @@SPID";
					cmd.CommandType = CommandType.Text;
					// The session id is read before the trace is created so the filter set at the
					// end can exclude this connection's own sp_trace calls.
					m_spid = Convert.ToInt32(cmd.ExecuteScalar());
					//initialize db id if desirable
					if(m_connParams.Database!=String.Empty){
						cmd.CommandText = "SELECT DB_ID(@dbname)";
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Clear();
						// A null Database also reaches this branch, because null differs from
						// String.Empty; it is sent as an empty string.
						cmd.Parameters.AddWithValue("@dbname",(object)m_connParams.Database ?? String.Empty);
						object dbid = cmd.ExecuteScalar();
						// DB_ID returns NULL for an unknown name, which ExecuteScalar gives as
						// DBNull. The thrown exception reaches the catch below, which undoes the
						// partial setup.
						if(dbid==DBNull.Value)
							throw new Exception("Database '" + m_connParams.Database + "' not found on server.");
						m_dbid = Convert.ToInt32(dbid);
					}else{
						m_dbid = 0;
					}
					//Create trace
					m_traceid = tracerCreate(cmd);
					//Setup columns (events)
					//SQL_BatchStarting
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchStarting,TracerColumn.TextData,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchStarting,TracerColumn.StartTime,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchStarting,TracerColumn.ClientHostName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchStarting,TracerColumn.ApplicationName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchStarting,TracerColumn.SQLLoginName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchStarting,TracerColumn.DatabaseID,true);
					//SQL_StmtStarting
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtStarting,TracerColumn.TextData,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtStarting,TracerColumn.StartTime,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtStarting,TracerColumn.ClientHostName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtStarting,TracerColumn.ApplicationName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtStarting,TracerColumn.SQLLoginName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtStarting,TracerColumn.DatabaseID,true);
					//RPC_Starting
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Starting,TracerColumn.TextData,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Starting,TracerColumn.StartTime,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Starting,TracerColumn.ClientHostName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Starting,TracerColumn.ApplicationName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Starting,TracerColumn.SQLLoginName,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Starting,TracerColumn.DatabaseID,true);
					//RPC_Completed
					tracerSetEvent(cmd,m_traceid,TracerEvent.RPC_Completed,TracerColumn.EndTime,true);
					//SQL_StmtCompleted
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtCompleted,TracerColumn.EndTime,true);
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_StmtCompleted,TracerColumn.Error,true);
					//SQL_BatchCompleted
					tracerSetEvent(cmd,m_traceid,TracerEvent.SQL_BatchCompleted,TracerColumn.EndTime,true);
					//Setup filter
					tracerSetFilter(cmd,m_traceid,TracerColumn.SPID,TracerLogicalOperator.AND,TracerComparisionOperator.NotEqual,m_spid);
				}
			}catch{
				// Any failure tears down whatever part was built (connection, trace) before the
				// original exception is rethrown, so the instance is left uninitialized rather
				// than half set up.
				UnInitialize();
				throw;
			}
		}
		//Reset tracer
		public void UnInitialize(){
			//if initialized
			if(m_connection!=null){
				//stop trace
				try{Stop();}catch(Exception ex){Settings.WriteLog(ex,false);}
				//remove trace
				try{tracerSetStatus(m_connection.CreateCommand(),m_traceid,TracerStatus.Remove);}catch(Exception ex){Settings.WriteLog(ex,false);}
				//close connection if not external
				if(!m_externConnection)
					try{m_connection.Close();}catch(Exception ex){Settings.WriteLog(ex,false);}
				//reset members
				m_connection = null;
				// m_spid and m_dbid keep their old values; only the connection, parameters and
				// trace id are reset.
				m_connParams = null;
				m_traceid = 0;
			}
		}
		//Start trace
		public void Start(){
			//if initialized
			if(m_connection==null)
				return;
			//if not started
			if(m_tracer == null){
				//start trace
				lock(m_connection){
					// The server trace is started before the reader thread exists, so
					// sp_trace_getdata in doTrace finds a running trace.
					tracerSetStatus(m_connection.CreateCommand(),m_traceid,TracerStatus.Start);
				}
				//start tracer thread
				m_tracer = new Thread(new ThreadStart(doTrace));
				// If the status call above throws, no thread is created and m_tracer stays null,
				// so a later Start tries again.
				m_tracer.Start();
			}
		}
		//Stop trace
		public void Stop(){
			//if initialized
			if(m_connection==null)
				return;
			//if started
			if(m_tracer != null){
				//stop trace
				lock(m_connection){
					// Stopping the server trace lets the blocking read in doTrace end. The abort
					// below also ends the thread, and doTrace's finally block still closes its
					// connection.
					try{tracerSetStatus(m_connection.CreateCommand(),m_traceid,TracerStatus.Stop);}catch(Exception ex){Settings.WriteLog(ex,false);}
				}
				//stop tracer thread
				try{m_tracer.Abort();}catch(Exception ex){Settings.WriteLog(ex,false);}
				// Clearing here makes Started false at once. doTrace's CompareExchange then finds
				// a different value and leaves the field unchanged.
				m_tracer = null;
			}
		}
	
		#endregion

		#region Private metods

		//Creates default trace.
		private int tracerCreate(SqlCommand cmd){
			// Each tracer* helper reuses the caller's command, clearing its parameters and
			// resetting its text and type, so the calls must run one at a time on a connection.
			cmd.CommandText = "sp_trace_create";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Clear();
			//IN/OUT: traceid
			cmd.Parameters.AddWithValue("@traceid",0);
			// InputOutput lets the server write the new trace id back into this parameter, and the
			// method reads it after execution.
			cmd.Parameters["@traceid"].Direction	= ParameterDirection.InputOutput;
			cmd.Parameters["@traceid"].SqlDbType	= SqlDbType.Int;
			cmd.Parameters["@traceid"].Value		= 0;
			//IN: options
			cmd.Parameters.AddWithValue("@options",1);
			//RETURN: return code (0 - success, something else - see Books Online for return code values)
			cmd.Parameters.Add("@retcode",SqlDbType.BigInt);
			// The procedure's return code arrives through this ReturnValue parameter and is
			// checked before the trace id is trusted.
			cmd.Parameters["@retcode"].Direction	= ParameterDirection.ReturnValue;
			//execute procedure
			cmd.ExecuteNonQuery();
			//validate return code
			int retcode = Convert.ToInt32(cmd.Parameters["@retcode"].Value);
			validateRetcode(retcode,"TraceCreate");
			//retrieve and return traceid
			return Convert.ToInt32(cmd.Parameters["@traceid"].Value);
		}

		//Used to exclude or include events to trace.
		private void tracerSetFilter(SqlCommand cmd, int traceid, TracerColumn columnid, TracerLogicalOperator logical_operator, TracerComparisionOperator comparison_operator,object value){
			// Adds one filter condition per call. Initialize uses it once, for the SPID exclusion.
			cmd.CommandText = "sp_trace_setfilter";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Clear();
			//IN: traceid
			cmd.Parameters.AddWithValue("@traceid",traceid);
			//IN: columnid
			cmd.Parameters.AddWithValue("@columnid",columnid);
			//IN: logical_operator
			cmd.Parameters.AddWithValue("@logical_operator",logical_operator);
			//IN: comparison_operator
			cmd.Parameters.AddWithValue("@comparison_operator",comparison_operator);
			//IN: value
			cmd.Parameters.AddWithValue("@value",value);
			//RETURN: return code (0 - success, something else - see Books Online for return code values)
			cmd.Parameters.AddWithValue("@retcode",0);
			cmd.Parameters["@retcode"].Direction	= ParameterDirection.ReturnValue;
			//execute procedure
			cmd.ExecuteNonQuery();
			//validate return code
			int retcode = Convert.ToInt32(cmd.Parameters["@retcode"].Value);
			validateRetcode(retcode,"TraceSetFilter");
		}

		//Used to include or exclude events to trace.
		private void tracerSetEvent(SqlCommand cmd, int traceid, TracerEvent eventid, TracerColumn columnid, bool on){
			// Each call switches one column on or off for one event, so Initialize makes one call
			// per event and column pair.
			cmd.CommandText = "sp_trace_setevent";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Clear();
			//IN: traceid
			cmd.Parameters.AddWithValue("@traceid",traceid);
			//IN: eventid
			cmd.Parameters.AddWithValue("@eventid",eventid);
			//IN: columnid
			cmd.Parameters.AddWithValue("@columnid",columnid);
			//IN: on
			cmd.Parameters.AddWithValue("@on",on);
			//RETURN: return code (0 - success, something else - see Books Online for return code values)
			cmd.Parameters.AddWithValue("@retcode",0);
			cmd.Parameters["@retcode"].Direction	= ParameterDirection.ReturnValue;
			//execute procedure
			cmd.ExecuteNonQuery();
			//validate return code
			int retcode = Convert.ToInt32(cmd.Parameters["@retcode"].Value);
			validateRetcode(retcode,"TraceSetEvent");
		}

		//Change trace status
		private void tracerSetStatus(SqlCommand cmd,int traceid,TracerStatus status){
			// Used by Start, Stop and UnInitialize with the TracerStatus value they need.
			cmd.CommandText = "sp_trace_setstatus";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Clear();
			//IN: traceid
			cmd.Parameters.AddWithValue("@traceid",traceid);
			//IN: status
			cmd.Parameters.AddWithValue("@status",status);
			//RETURN: return code (0 - success, something else - see Books Online for return code values)
			cmd.Parameters.AddWithValue("@retcode",0);
			cmd.Parameters["@retcode"].Direction	= ParameterDirection.ReturnValue;
			//execute procedure
			cmd.ExecuteNonQuery();
			//validate return code
			int retcode = Convert.ToInt32(cmd.Parameters["@retcode"].Value);
			validateRetcode(retcode,"TraceSetStatus");
		}

		//Generate trace event
		private void tracerGenerateEvent(SqlCommand cmd,TracerEvent eventid,string text,byte[] data){
			// Raises a user-defined event with a text and binary payload; it follows the same
			// return-code check as the other helpers.
			cmd.CommandText = "sp_trace_generateevent";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Clear();
			//IN: eventid
			cmd.Parameters.AddWithValue("@eventid",eventid);
			//IN: userinfo
			cmd.Parameters.AddWithValue("@userinfo",text);
			//IN: userdata
			cmd.Parameters.AddWithValue("@userdata",data);
			//RETURN: return code (0 - success, something else - see Books Online for return code values)
			cmd.Parameters.AddWithValue("@retcode",0);
			cmd.Parameters["@retcode"].Direction	= ParameterDirection.ReturnValue;
			//execute procedure
			cmd.ExecuteNonQuery();
			//validate return code
			int retcode = Convert.ToInt32(cmd.Parameters["@retcode"].Value);
			validateRetcode(retcode,"TraceGenerateEvent");
		}
 
		//Validate return code
		private void validateRetcode(int retcode,string function){
			// Turns a non-zero return code into an exception labelled with the calling helper. For
			// example, code 9 from a status change gives "TraceSetStatus: The specified Trace
			// Handle is not valid.", and an unlisted code such as 20 gives "Unknown error with
			// code 20.".
			switch(retcode){
				case 0:
					//success
					return;
				case 1:
					throw new Exception(function + ": Unknown error.");
				case 2:
					throw new Exception(function + ": The trace is currently running.");
				case 3:
					throw new Exception(function + ": The specified Event is not valid.");
				case 4:
					throw new Exception(function + ": The specified Column is not valid.");
				case 5:
					throw new Exception(function + ": The specified Column is not allowed for filtering.");
				case 6:
					throw new Exception(function + ": The specified Comparison Operator is not valid.");
				case 7:
					throw new Exception(function + ": The specified Logical Operator is not valid.");
				case 8:
					throw new Exception(function + ": The specified Status is not valid.");
				case 9:
					throw new Exception(function + ": The specified Trace Handle is not valid.");
				case 10:
					throw new Exception(function + ": Invalid options.");
				case 11:
					throw new Exception(function + ": The specified Column is used internally and cannot be removed.");
				case 12:
					throw new Exception(function + ": File not created.");
				case 13:
					throw new Exception(function + ": Out of memory.");
				case 14:
					throw new Exception(function + ": Invalid stop time.");
				case 15:
					throw new Exception(function + ": Invalid parameters.");
				case 16:
					throw new Exception(function + ": The function is not valid for this trace.");
				default:
					throw new Exception(function + ": Unknown error with code " + retcode.ToString()+ ".");
			}
		}

		//Tracer thread body
		private void doTrace(){
			// Maps a session id to the stack of starting records still waiting for their
			// completion. Every stack kept here holds at least one record, because a new stack
			// always gets a push and a stack is removed once it empties.
			ListDictionary recordsByLevel = new ListDictionary();
			ListDictionary dbNames = new ListDictionary();
			// The thread opens its own connection, because the read below blocks for as long as
			// the trace runs.
			SqlConnection connection = new SqlConnection(m_connParams.GetConnectionString());
			connection.Open();
			try{
				//initialize db names
				SqlCommand cmd = connection.CreateCommand();
				cmd.CommandText = "SELECT @@SPID";
				cmd.CommandType = CommandType.Text;
				// This reading session's id is used below to skip events produced by the reader
				// itself.
				int spid = Convert.ToInt32(cmd.ExecuteScalar());
				// Database names are loaded once at thread start, so a database created later
				// keeps an empty DatabaseName unless the DatabaseName column supplies one.
				cmd.CommandText = "SELECT dbid, name FROM master..sysdatabases";
				cmd.CommandType = CommandType.Text;
				DataTable table = new DataTable();
				SqlDataAdapter adp = new SqlDataAdapter(cmd);
				adp.Fill(table);
				foreach (DataRow row in table.Rows){
					dbNames.Add(Convert.ToInt32(row["dbid"]),row["name"].ToString());
				}
				table.Dispose();table=null;

				//get current trace data
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_trace_getdata";
				cmd.Parameters.AddWithValue("@traceid",m_traceid);
				cmd.Parameters.AddWithValue("@records",0);
				// A zero timeout lets the reader wait for new trace rows with no time limit.
				cmd.CommandTimeout = 0;
				SqlDataReader reader = cmd.ExecuteReader();

				TracerRecord record = null;
				TracerEvent source = TracerEvent.Unknown;

				while (reader.Read())
				{
					// Each row holds one column of one event: its column type, its length and its
					// raw bytes.
					int coltype		= Convert.ToInt32(reader.GetValue(0));
					int collen		= Convert.ToInt32(reader.GetValue(1));
					byte[] coldata		= (byte[])reader.GetValue(2);

					// TracerData fires for every row, including marker rows whose type has no
					// TracerColumn member.
					OnTracerData(new TracerDataArgs((TracerColumn)coltype,coldata,collen));
				
					//new event
					if(coltype == 65526 || coltype == 65522){
						//check if record finished
						if(record!=null){
							//skip events of our own reading connection
							if(record.SPID != spid){
								switch(source){
									case TracerEvent.SQL_BatchStarting:
									case TracerEvent.SQL_StmtStarting:
									case TracerEvent.RPC_Starting:
										// A starting record takes the top of its session's stack
										// as its Parent, giving the nesting of batches, statements
										// and RPC calls.
										Stack stack = (Stack)recordsByLevel[record.SPID];
										if(stack==null){
											stack = new Stack();
											recordsByLevel[record.SPID] = stack;
										}
										if(stack.Count > 0)
											record.Parent = (TracerRecord)stack.Peek();
										// The record is skipped when its parent is a statement
										// start with the same text. Example: a statement start
										// "SELECT 1" nested under a statement start "SELECT 1" is
										// neither pushed nor appended, while the same text under a
										// batch start is both pushed and appended.
										if(record.Parent==null || !(record.Parent.RecordSource==TracerEvent.SQL_StmtStarting && record.TextData==record.Parent.TextData)){
											stack.Push(record);
											OnRecordAppend(new TracerEventArgs(record,source));
										}
										break;
									case TracerEvent.SQL_BatchCompleted:
									case TracerEvent.SQL_StmtCompleted:
									case TracerEvent.RPC_Completed:
										Stack st = (Stack)recordsByLevel[record.SPID];
										if(st!=null){
											// The completed event is matched to the most recent
											// starting record of that session. Its EndTime and
											// Error are copied onto that record, so RecordChanged
											// passes the same object that RecordAppend passed
											// earlier.
											TracerRecord recu = (TracerRecord)st.Pop();
											recu.EndTime = record.EndTime;
											recu.Error = record.Error;
											record = recu;
											// A batch completion drops the session's whole stack,
											// discarding any statement starts still on it.
											// Otherwise the stack is removed only once it is
											// empty.
											if(st.Count == 0 || source==TracerEvent.SQL_BatchCompleted)
												recordsByLevel.Remove(record.SPID);
											OnRecordChanged(new TracerEventArgs(record,source));
										}
										break;
									default:
										// Other event types are passed on as new records without
										// stack handling.
										OnRecordAppend(new TracerEventArgs(record,source));
										break;
								}
							}
							record = null;
							source = TracerEvent.Unknown;
						}
					}
					//should have event for column
					if(coltype == 65526){
						// The event id is read from the first bytes of the marker row's data and
						// stamped on the new record.
						source =(TracerEvent)DataReader.ReadInt16(coldata,0);
						record = new TracerRecord();
						record.RecordSource = source;
						continue;
					}
					//no current record
					if(record==null)
						continue;
					switch((TracerColumn)coltype){
						case TracerColumn.TextData:
							// Text columns are decoded as UTF-16, the encoding used by
							// Encoding.Unicode.
							record.TextData = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.BinaryData:
							record.BinaryData = coldata;
							break;
						case TracerColumn.DatabaseID:
							// The numeric id is looked up in the names loaded at thread start;
							// unknown ids leave DatabaseName as it is.
							record.DatabaseID = (int)DataReader.ReadInt(coldata,0,collen);
							if(dbNames.Contains(record.DatabaseID))
								record.DatabaseName = dbNames[record.DatabaseID].ToString();
							break;
						case TracerColumn.TransactionID:
							record.TransactionID = coldata;
							break;
						case TracerColumn.Reserved5:
							record.Reserved5 = coldata;
							break;
						case TracerColumn.NTUserName:
							record.NTUserName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.NTDomainName:
							record.NTDomainName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.ClientHostName:
							record.ClientHostName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.ClientProcessID:
							record.ClientProcessID = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.ApplicationName:
							record.ApplicationName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.SQLLoginName:
							record.SQLLoginName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.SPID:
							record.SPID = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.Duration:
							// The value is scaled by 10,000 ticks, which treats it as
							// milliseconds. For example, 250 gives 2,500,000 ticks, or 0.25
							// seconds. CPU below uses the same scaling.
							record.Duration = new TimeSpan(DataReader.ReadInt(coldata,0,collen) * 10000L);
							break;
						case TracerColumn.StartTime:
							record.StartTime = DataReader.ReadSqlDateTime(coldata,0,collen).Value;
							break;
						case TracerColumn.EndTime:
							record.EndTime = DataReader.ReadSqlDateTime(coldata,0,collen).Value;
							break;
						case TracerColumn.Reads:
							record.Reads = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.Writes:
							record.Writes = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.CPU:
							record.CPU = new TimeSpan(DataReader.ReadInt(coldata,0,collen) * 10000L);
							break;
						case TracerColumn.Permissions:
							record.Permissions = coldata;
							break;
						case TracerColumn.Severity:
							record.Severity = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.EventSubClass:
							record.EventSubClass = coldata;
							break;
						case TracerColumn.ObjectID:
							record.ObjectID = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.Success:
							// Any non-zero value counts as success.
							record.Success = (int)DataReader.ReadInt(coldata,0,collen) != 0;
							break;
						case TracerColumn.IndexID:
							record.IndexID = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.IntegerData:
							record.IntegerData = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.ServerName:
							record.ServerName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.EventClass:
							record.EventClass = coldata;
							break;
						case TracerColumn.ObjectType:
							record.ObjectType = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.NestLevel:
							record.NestLevel = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.State:
							record.State = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.Error:
							record.Error = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.LockMode:
							record.LockMode = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.ObjectHandle:
							record.ObjectHandle = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.ObjectName:
							record.ObjectName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.DatabaseName:
							record.DatabaseName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.Filename:
							record.Filename = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.ObjectOwner:
							record.ObjectOwner = (int)DataReader.ReadInt(coldata,0,collen);
							break;
						case TracerColumn.TargetRoleName:
							record.TargetRoleName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.TargetUserName:
							record.TargetUserName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.DatabaseUserName:
							record.DatabaseUserName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.LoginSID:
							// The Guid constructor needs exactly 16 bytes of data.
							record.LoginSID = new Guid(coldata);
							break;
						case TracerColumn.TargetLoginName:
							record.TargetLoginName = Encoding.Unicode.GetString(coldata);
							break;
						case TracerColumn.TargetLoginSID:
							record.TargetLoginSID = new Guid(coldata);
							break;
						case TracerColumn.ColumnPermissions:
							record.ColumnPermissions = coldata;
							break;
					}
				}
			}finally{
				try{
					// Runs when reading ends normally, on an exception, or when Stop aborts the
					// thread, so the reading connection is always closed.
					connection.Close();
				}catch(Exception ex){
					Settings.WriteLog(ex,false);
				}
				// Cleared when reading ends for any reason, unless a newer thread has already taken
				// its place, so Started turns false even when the thread exits without Stop.
				Interlocked.CompareExchange(ref m_tracer, null, Thread.CurrentThread);
			}
		}
		#endregion
	}//Tracer

	#endregion

	#region TracerEventArgs

	//Used with Tracer.RecordAppend and Tracer.RecordChanged events
	public class TracerEventArgs: EventArgs{

		#region Properties

		//Record for event
		public TracerRecord Record{
			get{return m_record;}
		}
		//TracerEvent of SQL Server event
		public TracerEvent SourceEvent{
			get{return m_event;}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// doTrace creates one of these for each appended or changed record. For a completion,
		/// Record is the earlier starting record and SourceEvent is the completion event.
		/// </summary>
		public TracerEventArgs(TracerRecord record,TracerEvent sourceEvent){
			m_record = record;
			m_event = sourceEvent;
		}

		#endregion

		#region Private members

		private TracerRecord	m_record;
		private TracerEvent		m_event;

		#endregion
	}

	#endregion

	#region TracerDataArgs

	//Used with Tracer.TracerData event
	public class TracerDataArgs: EventArgs{

		#region Properties
	
		//TracerColumn value
		public TracerColumn Column{
			get{return m_column;}
		}
		//Data for column
		public byte[] Data{
			get{return m_data;}
		}
		//Length of data
		public int Length{
			get{return m_length;}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Column is the row's raw column type cast to TracerColumn, so it can hold values outside
		/// the enum, such as the marker types.
		/// </summary>
		public TracerDataArgs(TracerColumn column,byte[] data,int length){
			m_column = column;
			m_data = data;
			m_length = length;
		}

		#region Private members

		private TracerColumn	m_column;
		private byte[]			m_data;
		private int				m_length;
		#endregion

		#endregion
	}

	#endregion

	#region TracerRecord

	//Represents trace event data with common columns for easy access. Unsupported columns can be accessed by TracerDataArgs.Data property.
	public class TracerRecord{
		//SQL Server trace event
		public TracerEvent RecordSource;
		//Parent TracerRecord
		public TracerRecord Parent=null;
		//Columns
		public string TextData = String.Empty;
		/// <summary>
		/// Fields stay at their defaults (empty string, null, zero, MinValue or Guid.Empty) when
		/// the event did not carry that column.
		/// </summary>
		public byte[] BinaryData = null;
		public int DatabaseID;
		public byte[] TransactionID = null;
		public byte[] Reserved5 = null;
		public string NTUserName = String.Empty;
		public string NTDomainName = String.Empty;
		public string ClientHostName = String.Empty;
		public int ClientProcessID;
		public string ApplicationName = String.Empty;
		public string SQLLoginName = String.Empty;
		public int SPID;
		public TimeSpan Duration = TimeSpan.MinValue;
		public DateTime StartTime = DateTime.MinValue;
		public DateTime EndTime = DateTime.MinValue;
		public int Reads;
		public int Writes;
		public TimeSpan CPU = TimeSpan.MinValue;
		public byte[] Permissions = null;
		public int Severity;
		public byte[] EventSubClass = null;
		public int ObjectID;
		public bool Success = false;
		public int IndexID;
		public int IntegerData;
		public string ServerName = String.Empty;
		public byte[] EventClass = null;
		public string ObjectType = String.Empty;
		public int NestLevel;
		public int State;
		public int Error;
		public int LockMode;
		public int ObjectHandle;
		public string ObjectName = String.Empty;
		public string DatabaseName = String.Empty;
		public string Filename = String.Empty;
		public int ObjectOwner;
		public string TargetRoleName = String.Empty;
		public string TargetUserName = String.Empty;
		public string DatabaseUserName = String.Empty;
		public Guid LoginSID = Guid.Empty;
		public string TargetLoginName = String.Empty;
		public Guid TargetLoginSID = Guid.Empty;
		public byte[] ColumnPermissions = null;
	}
	#endregion
}
