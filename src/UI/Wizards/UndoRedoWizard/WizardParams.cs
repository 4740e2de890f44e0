/*
 * Holds the state of an undo or redo run: the chosen log records wrapped as LogRecordDescriptor
 * entries, the direction, the connection settings and the generated script. A descriptor does not
 * keep its script text in memory; it appends the text as UTF-16 bytes to a temporary file stream
 * shared by all descriptors and remembers its offset and length, then reads it back when asked.
 * InitScript must run before scripts are stored, because with no stream the setter keeps nothing
 * and the getter returns empty. ClearScript, which Dispose also calls, closes the stream, and the
 * file is deleted on close.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Collections;

using Quest.LogReader.SqlServer.PL;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class WizardParams : IDisposable
	{

		#region LogRecordDescriptor
		/// <summary>
		/// Wraps one chosen log record by its index, with its command type and object name captured
		/// at construction, plus script, script status and execution status.
		/// </summary>
		public class LogRecordDescriptor
		{
			private long  m_recordIndex;
			private LogCommandType m_commandType;
			private string m_tableName;
			private string m_scriptError = string.Empty;
			private string m_scriptWarning = string.Empty;
			private string m_execError   = string.Empty;

			private WizardParams m_owner;

			/// <summary>
			/// Where this record's script sits in the owner's shared stream; a length of zero means
			/// there is no script.
			/// </summary>
			private long m_scriptOffset;
			private int	 m_scriptLength;

			private bool m_isExecuted;

			public LogRecordDescriptor(LogRecord record, WizardParams owner)
			{
				m_recordIndex = record.Index;
				m_owner       = owner;
				m_commandType = record.CommandType;
				m_tableName   = string.Empty;

				// Name choice: a DML record gives its object name; a DDL record gives the first
				// non-null of the parent, old object and new object names; anything else leaves
				// the name empty.
				if(record.IsDML)
				{
					m_tableName = record.ObjectName;
				}
				else
					if(record.IsDDL)
				{
					if(record.DDLInfo.ParentInfo != null)
					{
						m_tableName = record.DDLInfo.ParentInfo.Name;
					}else
						if(record.DDLInfo.OldObjectInfo != null)
					{
						m_tableName = record.DDLInfo.OldObjectInfo.Name;
					}else
						if(record.DDLInfo.NewObjectInfo != null)
					{
						m_tableName = record.DDLInfo.NewObjectInfo.Name;
					}
				}
			}

			public LogRecord Record
			{
				// Looks the record up again by its stored index in whichever reader the owner
				// holds at the time of the call.
				get {return m_owner.LogReader.Records[m_recordIndex];}
			}

			public string RecordCommand
			{
				get 
				{
					// Under Undo the record's own command name is shown; otherwise the name of the
					// command GetUndoCommand returns for it.
					if(m_owner.Direction == Direction.Undo) {
						return LogCommandName.GetCommandName(m_commandType);
					}else{
						return LogCommandName.GetCommandName(
							LogCommandName.GetUndoCommand(m_commandType));
					}
				}
			}                       
             
			public string RecordTable
			{
				get {return m_tableName;}
			}

			public string Script
			{
				get
				{
					// Length is checked first, so a cleared script, a script never set, or an
					// empty string that was set all read as empty without touching the stream.
					if(m_scriptLength == 0) return string.Empty;

					if(m_owner.m_scriptStream == null) return string.Empty;

					// Seeks every time because the setter leaves the shared position at the end of
					// the stream.
					m_owner.m_scriptStream.Position = m_scriptOffset;

					byte[] buffer = new byte[m_scriptLength];

					m_owner.m_scriptStream.Read(buffer,0,m_scriptLength);

					// Unicode here is UTF-16, two bytes per character, matching the setter; a
					// 10-character script is 20 bytes.
					return Encoding.Unicode.GetString(buffer);
				}

				set
				{
					// Reset before the stream check, so with no stream open the earlier script is
					// dropped and the getter returns empty.
					m_scriptLength = 0;
					m_scriptOffset = 0;

					if(m_owner.m_scriptStream == null) return;

					// Every set appends at the end of the stream; the bytes of a replaced script
					// stay in the file but are no longer referenced.
					m_owner.m_scriptStream.Seek(0,SeekOrigin.End);

					m_scriptOffset = m_owner.m_scriptStream.Position;

					byte[] buffer = Encoding.Unicode.GetBytes(value);

					m_scriptLength = buffer.Length;

					m_owner.m_scriptStream.Write(buffer,0,m_scriptLength);
				}
			}

			public string ScriptError
			{
				get {return m_scriptError;}
				set {m_scriptError = value;}
			}

			public string ScriptWarning
			{
				get {return m_scriptWarning;}
				set {m_scriptWarning = value;}
			}

			public string ScriptStatusText
			{
				get
				{
					// An error takes priority over a warning.
					if(m_scriptError != string.Empty) return m_scriptError;
					if(m_scriptWarning != string.Empty) return m_scriptWarning;

					return string.Empty;
				}
			}

			/// <summary>
			/// 0 means no message, 1 an error and 2 a warning; when both are set the result is 1.
			/// </summary>
			public int ScriptStatus
			{
				get
				{
					if(m_scriptError != string.Empty) return 1;
					if(m_scriptWarning != string.Empty) return 2;

					return 0;
				}
			}

			public bool IsExecuted
			{
				get {return m_isExecuted;}
				set {m_isExecuted = value;}
			}

			public string ExecError
			{
				get {return m_execError;}
				set {m_execError = value;}
			}

			public int ExecStatus
			{
				get
				{
					// -1 means not executed, 1 executed with an error, 0 executed without one; the
					// error text counts only once IsExecuted is true.
					if(!m_isExecuted) return -1;
					if(m_execError != string.Empty) return 1;

					return 0;		                
				}
			}

			/// <summary>
			/// Resets the script position and all status, but keeps the record index, command type
			/// and table name.
			/// </summary>
			public void Clear()
			{
				m_scriptLength = 0;
				m_scriptOffset = 0;
				m_scriptError   = string.Empty;
				m_scriptWarning = string.Empty;
				m_execError     = string.Empty;
				m_isExecuted    = false;
			}
		}
		#endregion
		
		
		#region Params
		private LogReaderSQL  m_reader;
		private ConnectParams m_connectParams = new ConnectParams();

		/// <summary>
		/// Holds LogRecordDescriptor objects in the order that suits the current direction.
		/// </summary>
		private ArrayList m_records = new ArrayList();

		private Direction m_direction;

		private string m_tempFileName = string.Empty;

		private string m_error = string.Empty;

		private bool m_ignoreUncommited = true;

		private bool m_isExecuted;

		private bool m_isOpenToad;
		#endregion

		#region ShowSql Event
		private ShowGeneratedSqlEventHandler m_showSql;

		public event ShowGeneratedSqlEventHandler ShowGeneratedSql 
		{
			add 	 {m_showSql += value;}
			remove   {m_showSql -= value;}
		}
		#endregion

		/// <summary>
		/// Shared by every descriptor; null until InitScript runs and again after ClearScript.
		/// </summary>
		private System.IO.Stream m_scriptStream;

		#region Constructor & Dispose methods
		public WizardParams()
		{
		}

		public void Dispose()
		{
			ClearScript();
		}
		#endregion

		#region Properties
		public LogReaderSQL LogReader
		{
			get {return m_reader;}
			// ConnectParams is replaced only when the new reader and its ConnectParams are both
			// non-null; otherwise the earlier settings stay.
			set 
			{
				m_reader = value;
				
				if(m_reader != null)
				{
					if(m_reader.ConnectParams != null)
					{
						m_connectParams = new ConnectParams(m_reader.ConnectParams);
					}
				}
			}
		}

		public Direction Direction
		{
			get {return m_direction;}
			set
			{         
				// A change of direction reverses Records, so A, B, C becomes C, B, A; setting the
				// value it already has changes nothing.
				if(m_direction != value)
				{
					m_direction = value;

					// A new list is built, so any list obtained earlier from Records keeps the old
					// order.
					ArrayList records = new ArrayList();
					for(int k = m_records.Count -1; k >= 0; k--)
					{
						records.Add(m_records[k]);                               
					}

					m_records = records;
				}
			}
		}

		public bool IgnoreUncommited
		{
			get {return m_ignoreUncommited;}
			set {m_ignoreUncommited = value;}
		}

		public string TempFileName
		{
			get {return m_tempFileName;}
			set {m_tempFileName = value;}
		}

		public System.Collections.ArrayList Records
		{
			get {return m_records;}
		}

		public string Script
		{
			get
			{
				// Builds the whole script in memory, with no progress reporting.
				System.IO.StringWriter stream = new System.IO.StringWriter();

				WriteScript(stream,null);

				return stream.GetStringBuilder().ToString();
			}
		}

		/// <summary>
		/// LogReader must be set first, because the load mode is read from it.
		/// </summary>
		public void WriteScript(TextWriter stream, ICallbackHandler callback)
		{
			if(callback != null)
			{
				callback.InitSteps(new string[]{Settings.GetString("Title_SaveScript")});
				callback.StartStep(0,Settings.GetString("Title_SaveScript"));
			}

			stream.Write(ScriptGenerator.ScriptInfo);

			// A USE line for the connection's database is written only when the log was loaded
			// online.
			if(m_reader.LoadParameters.LoadMode == LogLoadMode.Online)
				stream.WriteLine("USE " + 
					ScriptGenerator.GetBracketName(ConnectParams.Database));

			stream.Write(ScriptGenerator.ScriptStart);

			int countRecords    = Records.Count;
			int countRecordIter = 0;

			int progress     = 0;
			int oldProgress  = 0;

			// Set after the first non-empty script so that GO appears only between scripts; three
			// non-empty scripts give two GO lines.
			bool beginSem = false;

			string script;

			foreach(WizardParams.LogRecordDescriptor rec in Records)
			{
				script = rec.Script;

				if(script != string.Empty) 
				{
					if(beginSem)
					{
						stream.WriteLine("GO");
					}
					else
					{
						beginSem = true;
					}
					stream.Write(script);
				}

				countRecordIter++;

				if(callback != null)
				{
	  			// A cancel ends the loop, but the closing text and FinishStep still follow.
	  			if(callback.IsCanceled) break;

					// Integer percent: with 3 records this gives 33, 66 and 100, and ProgressStep
					// runs only when the value changes.
					progress = countRecordIter*100/countRecords;

					if(progress != oldProgress) 
					{
						oldProgress = progress;
						callback.ProgressStep(oldProgress);
					}
				}
			}

			stream.Write(ScriptGenerator.ScriptStop);

			if(callback != null)
			{
				callback.FinishStep();
			}
		}

		public string Error
		{
			get {return m_error;}
			set {m_error = value;}
		}

		public bool IsExecuted
		{
			get {return m_isExecuted;}
			set {m_isExecuted = value;}
		}

		public bool IsOpenToad
		{
			get {return m_isOpenToad;}
			set {m_isOpenToad = value;}
		}

		public ConnectParams ConnectParams
		{
			get {return m_connectParams;}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Builds the list in the given order as if the direction were Redo, then restores the
		/// saved direction through the property, which reverses the list if that direction differs;
		/// with Undo saved, input A, B, C ends as C, B, A.
		/// </summary>
		public void SetRecords(LogRecord[] records)
		{
			m_records.Clear();
			Direction savedDirection = m_direction;
			m_direction = Direction.Redo;
			foreach(LogRecord rec in records)
			{
				m_records.Add(new LogRecordDescriptor(rec,this));
			}

			Direction = savedDirection;
		}
		#endregion

		#region Internal methods
		internal void InitScript()
		{
			ClearScript();
			// The earlier stream is closed first, so scripts stored before are lost; the new file
			// is opened for this process only, with a 512-byte buffer, and is deleted when closed.
			m_scriptStream = new System.IO.FileStream(Settings.GetTempFileName(),System.IO.FileMode.Create,
				System.IO.FileAccess.ReadWrite,System.IO.FileShare.None,512,System.IO.FileOptions.DeleteOnClose);
		}

		internal void ClearScript()
		{
			// Does nothing when no stream is open, so it can be called more than once.
			if(m_scriptStream != null)
			{
				m_scriptStream.Close();
				m_scriptStream = null;
			}
		}


		#endregion
	}
}
