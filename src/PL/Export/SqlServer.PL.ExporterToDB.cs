/*
 * Writes exported log data into a SQL Server table over one connection and one transaction.
 * BeginExport opens the connection, switches to the target database and starts the transaction;
 * DoExport and EndExport depend on that state, and EndExport commits and releases it. DoExport
 * fetches the first record with NextRecord and lets its wrapper type choose the table layout and
 * an IDataReader adapter. It creates the table when it does not exist and streams rows to
 * SqlBulkCopy. The adapter pulls the remaining records from the exporter through NextRecord until
 * it returns null, and columns are mapped by name against the destination table's schema.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Quest.LogReader.SqlServer.Wrappers;

namespace Quest.LogReader.SqlServer.PL.Export
{
	#region ExporterToDB
	public class ExporterToDB : Exporter
	{
		private ConnectParams m_connectParams;		// connect parameters
		private string m_tableName;					// remote table name
		private SqlConnection m_connection;			// server connection
		/// <summary>
		/// Every command here runs in this transaction: the existence test, table creation, schema
		/// read and bulk copy. The field is set to null after a rollback or commit so later steps
		/// skip it.
		/// </summary>
		private SqlTransaction m_transaction;		// all data are exported by one transaction

		/// <summary>
		/// Constructor
		/// </summary>
		public ExporterToDB(bool full, ConnectParams connectParams, string tableName)
			: base(full)
		{
			m_connectParams = new ConnectParams(connectParams);
			m_tableName = tableName;
		}

		/// <summary>
		/// Progress caption
		/// </summary>
		protected override string Caption
		{
			get { return Settings.GetString("Info_ExportToDB"); }
		}

		/// <summary>
		/// Open connection
		/// </summary>
		protected override void BeginExport()
		{
			// The database is selected with ChangeDatabase after opening, and the transaction
			// starts only after that, so all later work runs in the target database.
			m_connection = new SqlConnection(m_connectParams.GetConnectionString());
			try
			{
				// Open connection
				m_connection.Open();
				m_connection.ChangeDatabase(m_connectParams.Database);
				m_transaction = m_connection.BeginTransaction();
			}
			catch
			{
				// On failure, any transaction already started is rolled back, the connection field
				// is cleared and the original exception is rethrown to the caller.
				if (m_transaction != null)
					m_transaction.Rollback();
				m_connection = null;				
				throw;
			}
		}

		/// <summary>
		/// Export data
		/// </summary>
		protected override void DoExport()
		{
			// The whole export sits in one try so that any failure, from table creation to the
			// bulk write, rolls back everything done in the transaction.
			try
			{
				// Test for null!
				object commonRecord = NextRecord();
				// With no records at all the method returns before touching the database, so no
				// table is created.
				if (commonRecord == null)
					return;

				// Create table for command and fill it by command data
				ExportDataReader reader = null;
				// Only the first record's type selects the layout. The adapter casts every later
				// record to the same wrapper type; a record of another type makes that cast fail
				// inside GetValue, which then returns DBNull for every field of that row.
				if (commonRecord is CommandWrapper)
				{
					// Create table
					if (!TestTableExists())
						CreateTableForCommand();
					// Create adapter
					reader = new ExportDataReaderCommand(this, commonRecord as CommandWrapper);
				}
				// Create table for record and fill it by record data
				else if (commonRecord is RecordWrapper)
				{
					// Create table
					if (!TestTableExists())
						CreateTableForRecord();
					// Create adapter
					reader = new ExportDataReaderRecord(this, commonRecord as RecordWrapper);
				}
				else if (commonRecord is TransactionWrapper)
				{
					// Create table
					if (!TestTableExists())
						CreateTableForTransaction();
					// Create adapter
					reader = new ExportDataReaderTransaction(this, commonRecord as TransactionWrapper);
				}
				else
					throw new Exception(Settings.GetString("Error_UnrecognizedRecordType"));

				// Write data
				// !!!!!!!!!!!!!!
				// It is very important to use SqlBulkCopyOptions.TableLock for reserve total table affinity in transaction.
				// Transaction deadlock can happen without this.
				// !!!!!!!!!!!!!!
				SqlBulkCopy writer = new SqlBulkCopy(m_connection, SqlBulkCopyOptions.TableLock, m_transaction);
				// Mapping reads the destination table's schema, so it must run after the table has
				// been created above and before WriteToServer.
				CreateColumnMapping(reader, writer);
				writer.DestinationTableName = m_tableName;
				try
				{
					// WriteToServer drives reader.Read, which keeps calling NextRecord, so all
					// remaining records are consumed within this one call.
					writer.WriteToServer(reader);
				}
				finally
				{
					writer.Close();
				}
			}
			catch
			{
				// Errors from Rollback itself are swallowed so that the original exception is the
				// one rethrown. Clearing the field makes EndExport skip the commit.
				if (m_transaction != null)
				{
					try
					{
						m_transaction.Rollback();
					}
					catch
					{
					}
					m_transaction = null;
				}
				throw;
			}
		}

		/// <summary>
		/// Commit transaction and close connection
		/// </summary>
		protected override void EndExport()
		{
			try
			{
				// Commit errors are passed on to the caller once the connection is released.
				if (m_transaction != null)
					m_transaction.Commit();
			}
			finally
			{
				m_transaction = null;
				// The connection is released whether or not Commit threw, and both fields end up
				// null.
				if (m_connection != null)
				{
					m_connection.Dispose();
					m_connection = null;
				}
			}
		}

		/// <summary>
		/// Test for exists table
		/// </summary>
		protected virtual bool TestTableExists()
		{
			// object_id returns NULL for an unknown name, which ExecuteScalar surfaces as DBNull.
			// Because the query runs inside the transaction, it sees a table created earlier in
			// the same transaction.
			SqlCommand cmd = m_connection.CreateCommand();
			cmd.Transaction = m_transaction;
			cmd.CommandText = "SELECT object_id(@tableName)";
			cmd.Parameters.AddWithValue("@tableName", m_tableName);
			return !(cmd.ExecuteScalar() is DBNull);
		}

		/// <summary>
		/// Create table for store command data
		/// </summary>
		protected virtual void CreateTableForCommand()
		{
			StringBuilder cmdText = new StringBuilder();
			// These column names must equal the names ExportDataReaderCommand.GetName returns,
			// because CreateColumnMapping matches by name. The six base columns plus six Full
			// columns give that reader's 12 fields.
			cmdText.AppendLine("CREATE TABLE " + m_tableName + " (");
			cmdText.AppendLine(" [Lsn]           char(22)");
			cmdText.AppendLine(",[Name]          varchar(30)");
			cmdText.AppendLine(",[ObjectName]    nvarchar(257)");
			cmdText.AppendLine(",[ParentName]    nvarchar(257)");
			cmdText.AppendLine(",[Date]          datetime");
			cmdText.AppendLine(",[TransactionID] char(13)");
			if (Full)
			{
				cmdText.AppendLine(",[Type]       char(3)");
				cmdText.AppendLine(",[ObjectID]   int");
				cmdText.AppendLine(",[ParentID]   int");
				cmdText.AppendLine(",[Commited]   bit");
				cmdText.AppendLine(",[RedoScript] ntext");
				cmdText.AppendLine(",[UndoScript] ntext");
			}
			cmdText.AppendLine(")");
			SqlCommand cmd = m_connection.CreateCommand();
			cmd.Transaction = m_transaction;
			cmd.CommandText = cmdText.ToString();
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Create table for store record data
		/// </summary>
		protected virtual void CreateTableForRecord()
		{
			StringBuilder cmdText = new StringBuilder();
			// Names match ExportDataReaderRecord.GetName; six base columns plus eight Full columns
			// give its 14 fields.
			cmdText.AppendLine("CREATE TABLE " + m_tableName + " (");
			cmdText.AppendLine(" [Lsn]           char(22)");
			cmdText.AppendLine(",[Operation]     varchar(30)");
			cmdText.AppendLine(",[Context]       varchar(30)");
			cmdText.AppendLine(",[ObjectName]    nvarchar(257)");
			cmdText.AppendLine(",[Date]          datetime");
			cmdText.AppendLine(",[TransactionID] char(13)");
			if (Full)
			{
				cmdText.AppendLine(",[PreviousLsn] char(22)");
				cmdText.AppendLine(",[Flags]       varchar(256)");
				cmdText.AppendLine(",[ObjectID]    int");
				cmdText.AppendLine(",[IndexID]     int");
				cmdText.AppendLine(",[PreviousPageLsn] char(22)");
				cmdText.AppendLine(",[PageID]      char(13)");
				cmdText.AppendLine(",[SlotID]      int");
				cmdText.AppendLine(",[Commited]    bit");
			}
			cmdText.AppendLine(")");
			SqlCommand cmd = m_connection.CreateCommand();
			cmd.Transaction = m_transaction;
			cmd.CommandText = cmdText.ToString();
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Create table for store transaction data
		/// </summary>
		protected virtual void CreateTableForTransaction()
		{
			StringBuilder cmdText = new StringBuilder();
			// Names match ExportDataReaderTransaction.GetName; six base columns plus four Full
			// columns give its 10 fields.
			cmdText.AppendLine("CREATE TABLE " + m_tableName + " (");
			cmdText.AppendLine(" [TransactionID] char(13)");
			cmdText.AppendLine(",[Type]          varchar(10)");
			cmdText.AppendLine(",[Name]          varchar(1024)");
			cmdText.AppendLine(",[BeginTime]     datetime");
			cmdText.AppendLine(",[EndTime]       datetime");
			cmdText.AppendLine(",[Commited]      bit");
			if (Full)
			{
				cmdText.AppendLine(",[BeginLsn]     char(22)");
				cmdText.AppendLine(",[EndLsn]       char(22)");
				cmdText.AppendLine(",[RecordCount]  int");
				cmdText.AppendLine(",[CommandCount] int");
			}
			cmdText.AppendLine(")");
			SqlCommand cmd = m_connection.CreateCommand();
			cmd.Transaction = m_transaction;
			cmd.CommandText = cmdText.ToString();
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Create columns mapping
		/// </summary>
		protected virtual void CreateColumnMapping(IDataReader reader, SqlBulkCopy writer)
		{
			// FillSchema with SchemaType.Source loads only the destination table's column metadata
			// into schemaTable, not its rows.
			SqlCommand cmd = m_connection.CreateCommand();
			cmd.Transaction = m_transaction;
			cmd.CommandText = "SELECT * FROM " + m_tableName;
			SqlDataAdapter cmdAdapter = new SqlDataAdapter(cmd);
			DataTable schemaTable = new DataTable();
			cmdAdapter.FillSchema(schemaTable, SchemaType.Source);
			// Only reader fields whose name exists in the table are mapped. For example, a
			// non-Full export into a table created with the Full layout maps six columns, and the
			// copy does not write the other table columns.
			for (int i = 0; i < reader.FieldCount; i++)
			{
				String name = reader.GetName(i);
				if (schemaTable.Columns.Contains(name))
					writer.ColumnMappings.Add(name, name);
			}
			// A table that shares no column name with the reader, such as one created for another
			// record type, yields zero mappings and stops the export with an error.
			if (writer.ColumnMappings.Count == 0)
				throw new Exception(Settings.GetString("Error_EmptyColumnMapping", m_tableName));
		}

		//
		// IDataReader adapters
		//
		private abstract class ExportDataReader  : IDataReader
		{
			/// <summary>
			/// Adapts the exporter's record stream to IDataReader for SqlBulkCopy; each subclass
			/// supplies the field count, names and values for one wrapper type.
			/// </summary>
			private ExporterToDB m_exporter;
			private object m_record;
			/// <summary>
			/// True while the record passed to the constructor, already fetched by DoExport, has
			/// not yet been handed out by Read.
			/// </summary>
			private bool m_recordLoaded;

			public ExportDataReader(ExporterToDB exporter, object record)
			{
				m_exporter = exporter;
				m_record = record;
				m_recordLoaded = true;
			}

			protected bool IsFull
			{
				get { return m_exporter.Full; }
			}

			protected object CurrentRecord
			{
				get { return m_record; }
			}

			/// <summary>
			/// Read hands out the preloaded first record once and then fetches one record per call.
			/// With records A and B, the first call yields A, the second calls NextRecord for B,
			/// and the third gets null and returns false.
			/// </summary>
			public virtual bool Read()
			{
				if (!m_recordLoaded)
					m_record = m_exporter.NextRecord();
				m_recordLoaded = false;
				return (m_record != null);
			}

			/// <summary>
			/// Close and Dispose do nothing because the record source belongs to the exporter.
			/// </summary>
			public void Close()
			{
			}

			public int Depth
			{
				get { return 0; }
			}

			public DataTable GetSchemaTable()
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool IsClosed
			{
				get { return false; }
			}

			public bool NextResult()
			{
				return false;
			}

			public int RecordsAffected
			{
				get { throw new Exception("The method or operation is not implemented."); }
			}

			public void Dispose()
			{
			}

			public Type GetFieldType(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public abstract int FieldCount { get; }
			public abstract object GetValue(int i);
			public abstract string GetName(int i);

			/// <summary>
			/// Lookup is a linear, case-insensitive match against GetName; an unknown name throws
			/// instead of returning -1.
			/// </summary>
			public int GetOrdinal(string name)
			{
				for (int i = 0; i < FieldCount; i++)
					if (GetName(i).ToLower() == name.ToLower())
						return i;
				throw new Exception(Settings.GetString("Error_ColumnNotFound", name));
			}

			public bool GetBoolean(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public byte GetByte(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public char GetChar(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public IDataReader GetData(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public string GetDataTypeName(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public DateTime GetDateTime(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public decimal GetDecimal(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public double GetDouble(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public float GetFloat(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public Guid GetGuid(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public short GetInt16(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public int GetInt32(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public long GetInt64(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public string GetString(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public int GetValues(object[] values)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool IsDBNull(int i)
			{
				// Because IsDBNull goes through GetValue, a missing date, a failed property read
				// or an index past the known fields all count as null.
				return (GetValue(i) is DBNull);
			}

			public object this[string name]
			{
				get { return GetValue(GetOrdinal(name)); }
			}

			public object this[int i]
			{
				get { return GetValue(i); }
			}
		}

		// Export table records
		private class ExportDataReaderCommand : ExportDataReader
		{
			public ExportDataReaderCommand(ExporterToDB exporter, CommandWrapper record)
				: base(exporter, record)
			{
			}

			public override int FieldCount
			{
				// Indices 0 to 5 are the base columns and 6 to 11 the Full columns, so the
				// non-Full count simply stops before the Full fields.
				get { return IsFull ? 12 : 6; }
			}

			public override object GetValue(int i)
			{
				try
				{
					CommandWrapper commandWrapper = (CommandWrapper)CurrentRecord;
					switch (i)
					{
						case 0 : return commandWrapper.Lsn;
						case 1 : return commandWrapper.Name;
						case 2 : return commandWrapper.ObjectName;
						case 3 : return commandWrapper.ParentName;
						// DateTime.MinValue marks an absent date and is sent as DBNull, which also
						// keeps out of the column a value the SQL Server datetime type cannot
						// hold.
						case 4 : return commandWrapper.Date == DateTime.MinValue ? (object)DBNull.Value : commandWrapper.Date;
						case 5 : return commandWrapper.TransactionID;
						case 6 : return commandWrapper.Type;
						case 7 : return commandWrapper.ObjectID;
						case 8 : return commandWrapper.ParentID;
						case 9 : return commandWrapper.Commited;
						case 10: return commandWrapper.RedoScript;
						case 11: return commandWrapper.UndoScript;
						default: return DBNull.Value;
					}
				}
				catch
				{
					// Any exception while reading the current record, including a failed cast to
					// CommandWrapper, turns into NULL for this field rather than stopping the bulk
					// copy.
					return DBNull.Value;
				}
			}

			public override string GetName(int i)
			{
				switch (i)
				{
					case 0 : return "Lsn";
					case 1 : return "Name";
					case 2 : return "ObjectName";
					case 3 : return "ParentName";
					case 4 : return "Date";
					case 5 : return "TransactionID";
					case 6 : return "Type";
					case 7 : return "ObjectID";
					case 8 : return "ParentID";
					case 9 : return "Commited";
					case 10: return "RedoScript";
					case 11: return "UndoScript";
					// Unlike GetValue, which returns DBNull for an unknown index, GetName throws
					// for one.
					default: throw new Exception(Settings.GetString("Error_FieldIndexOutOfRange", i));
				}
			}
		}

		// Export table records
		private class ExportDataReaderRecord : ExportDataReader
		{
			public ExportDataReaderRecord(ExporterToDB exporter, RecordWrapper record)
				: base(exporter, record)
			{
			}

			public override int FieldCount
			{
				// Indices 0 to 5 are the base columns and 6 to 13 the Full columns created by
				// CreateTableForRecord.
				get { return IsFull ? 14 : 6; }
			}

			public override object GetValue(int i)
			{
				try
				{
					RecordWrapper recordWrapper = (RecordWrapper)CurrentRecord;
					switch (i)
					{
						case 0 : return recordWrapper.Lsn;
						case 1 : return recordWrapper.Operation;
						case 2 : return recordWrapper.Context;
						case 3 : return recordWrapper.ObjectName;
						// The same absent-date rule as the command reader applies: MinValue
						// becomes NULL.
						case 4 : return recordWrapper.Date == DateTime.MinValue ? (object)DBNull.Value : recordWrapper.Date;
						case 5 : return recordWrapper.TransactionID;
						case 6 : return recordWrapper.PreviousLsn;
						case 7 : return recordWrapper.Flags;
						case 8 : return recordWrapper.ObjectID;
						case 9 : return recordWrapper.IndexID;
						case 10: return recordWrapper.PreviousPageLsn;
						case 11: return recordWrapper.PageID;
						case 12: return recordWrapper.SlotID;
						case 13: return recordWrapper.Commited;
						default: return DBNull.Value;
					}
				}
				catch
				{
					// Exceptions, including a failed cast to RecordWrapper, become DBNull for this
					// field.
					return DBNull.Value;
				}
			}

			public override string GetName(int i)
			{
				switch (i)
				{
					case 0 : return "Lsn";
					case 1 : return "Operation";
					case 2 : return "Context";
					case 3 : return "ObjectName";
					case 4 : return "Date";
					case 5 : return "TransactionID";
					case 6 : return "PreviousLsn";
					case 7 : return "Flags";
					case 8 : return "ObjectID";
					case 9 : return "IndexID";
					case 10: return "PreviousPageLsn";
					case 11: return "PageID";
					case 12: return "SlotID";
					case 13: return "Commited";
					default: throw new Exception(Settings.GetString("Error_FieldIndexOutOfRange", i));
				}
			}
		}

		// Export table records
		private class ExportDataReaderTransaction : ExportDataReader
		{
			public ExportDataReaderTransaction(ExporterToDB exporter, TransactionWrapper record)
				: base(exporter, record)
			{
			}

			public override int FieldCount
			{
				// Indices 0 to 5 are the base columns and 6 to 9 the Full columns created by
				// CreateTableForTransaction.
				get { return IsFull ? 10 : 6; }
			}

			public override object GetValue(int i)
			{
				try
				{
					TransactionWrapper tranWrapper = (TransactionWrapper)CurrentRecord;
					switch (i)
					{
						case 0 : return tranWrapper.TransactionID;
						case 1 : return tranWrapper.Type;
						case 2 : return tranWrapper.Name;
						// Begin and end times each map MinValue to NULL independently. A
						// transaction with only a begin time keeps BeginTime and gets a NULL
						// EndTime.
						case 3 : return tranWrapper.BeginTime == DateTime.MinValue ? (object)DBNull.Value : tranWrapper.BeginTime;
						case 4 : return tranWrapper.EndTime == DateTime.MinValue ? (object)DBNull.Value : tranWrapper.EndTime;
						case 5 : return tranWrapper.Commited;
						case 6 : return tranWrapper.BeginLsn;
						case 7 : return tranWrapper.EndLsn;
						case 8 : return tranWrapper.RecordCount;
						case 9 : return tranWrapper.CommandCount;
						default: return DBNull.Value;
					}
				}
				catch
				{
					// Exceptions, including a failed cast to TransactionWrapper, become DBNull for
					// this field.
					return DBNull.Value;
				}
			}

			public override string GetName(int i)
			{
				switch (i)
				{
					case 0 : return "TransactionID";
					case 1 : return "Type";
					case 2 : return "Name";
					case 3 : return "BeginTime";
					case 4 : return "EndTime";
					case 5 : return "Commited";
					case 6 : return "BeginLsn";
					case 7 : return "EndLsn";
					case 8 : return "RecordCount";
					case 9 : return "CommandCount";
					default: throw new Exception(Settings.GetString("Error_FieldIndexOutOfRange", i));
				}
			}
		}
	}
	#endregion
}
