using System;
using System.Globalization;
using System.IO;
using Quest.LogReader.SqlServer.Wrappers;

namespace Quest.LogReader.SqlServer.PL.Export
{
	/// <summary>
	/// Base of the file exporters: turns each wrapper into a row of named text fields, with the
	/// same columns as ExporterToDB, and leaves the layout to the subclass.
	/// </summary>
	public abstract class ExporterToText : ExporterToStream
	{
		protected delegate object FieldValue(int index);

		private static readonly string[] s_commandFields = { "Lsn", "Name", "ObjectName", "ParentName", "Date", "TransactionID",
			"Type", "ObjectID", "ParentID", "Commited", "RedoScript", "UndoScript" };
		private static readonly string[] s_recordFields = { "Lsn", "Operation", "Context", "ObjectName", "Date", "TransactionID",
			"PreviousLsn", "Flags", "ObjectID", "IndexID", "PreviousPageLsn", "PageID", "SlotID", "Commited" };
		private static readonly string[] s_transactionFields = { "TransactionID", "Type", "Name", "BeginTime", "EndTime", "Commited",
			"BeginLsn", "EndLsn", "RecordCount", "CommandCount" };

		private string[] m_fields;
		private bool m_started;

		protected ExporterToText(bool full, Stream stream)
			: base(full, stream)
		{
		}

		/// <summary>
		/// Writes the start of the document and the column names.
		/// </summary>
		protected abstract void WriteBegin(string[] fields);

		protected abstract void WriteRow(string[] fields, string[] values);

		/// <summary>
		/// Closes the document; called only when WriteBegin was called.
		/// </summary>
		protected abstract void WriteEnd();

		protected override void StartExportCommand()
		{
			start(s_commandFields);
		}

		protected override void StartExportRecord()
		{
			start(s_recordFields);
		}

		protected override void StartExportTransaction()
		{
			start(s_transactionFields);
		}

		protected override void ExportCommand(CommandWrapper command)
		{
			write(delegate(int i)
			{
				switch (i)
				{
					case 0: return command.Lsn;
					case 1: return command.Name;
					case 2: return command.ObjectName;
					case 3: return command.ParentName;
					case 4: return command.Date;
					case 5: return command.TransactionID;
					case 6: return command.Type;
					case 7: return command.ObjectID;
					case 8: return command.ParentID;
					case 9: return command.Commited;
					case 10: return command.RedoScript;
					default: return command.UndoScript;
				}
			});
		}

		protected override void ExportRecord(RecordWrapper record)
		{
			write(delegate(int i)
			{
				switch (i)
				{
					case 0: return record.Lsn;
					case 1: return record.Operation;
					case 2: return record.Context;
					case 3: return record.ObjectName;
					case 4: return record.Date;
					case 5: return record.TransactionID;
					case 6: return record.PreviousLsn;
					case 7: return record.Flags;
					case 8: return record.ObjectID;
					case 9: return record.IndexID;
					case 10: return record.PreviousPageLsn;
					case 11: return record.PageID;
					case 12: return record.SlotID;
					default: return record.Commited;
				}
			});
		}

		protected override void ExportTransaction(TransactionWrapper transaction)
		{
			write(delegate(int i)
			{
				switch (i)
				{
					case 0: return transaction.TransactionID;
					case 1: return transaction.Type;
					case 2: return transaction.Name;
					case 3: return transaction.BeginTime;
					case 4: return transaction.EndTime;
					case 5: return transaction.Commited;
					case 6: return transaction.BeginLsn;
					case 7: return transaction.EndLsn;
					case 8: return transaction.RecordCount;
					default: return transaction.CommandCount;
				}
			});
		}

		/// <summary>
		/// The document is closed even after a failure or a cancel, so a partial export is still
		/// a complete file.
		/// </summary>
		protected override void EndExport()
		{
			if (m_started)
			{
				m_started = false;
				WriteEnd();
			}
			base.EndExport();
		}

		/// <summary>
		/// A short export writes only the first six fields, as ExporterToDB does.
		/// </summary>
		private void start(string[] fields)
		{
			m_fields = fields;
			if (!Full)
			{
				m_fields = new string[6];
				Array.Copy(fields, m_fields, 6);
			}
			m_started = true;
			WriteBegin(m_fields);
		}

		/// <summary>
		/// A field whose value cannot be read is left empty, as ExporterToDB does.
		/// </summary>
		private void write(FieldValue value)
		{
			string[] values = new string[m_fields.Length];
			for (int i = 0; i < values.Length; i++)
			{
				object data;
				try
				{
					data = value(i);
				}
				catch
				{
					data = null;
				}
				if (data is DateTime)
					values[i] = (DateTime)data == DateTime.MinValue ? string.Empty : ((DateTime)data).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
				else
					values[i] = Convert.ToString(data, CultureInfo.InvariantCulture);
			}
			WriteRow(m_fields, values);
		}
	}
}
