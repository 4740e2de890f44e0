/*
 * Exporter implements a fixed run. Export stores the record count, the data delegate and the
 * callback, opens a single progress step, then calls BeginExport, DoExport and EndExport; finally
 * blocks ensure EndExport and FinishStep run even if an earlier step throws. Subclasses pull rows
 * through NextRecord, which requests indexes 0, 1, 2 and so on and returns null at the end of the
 * data or after a cancel. ExporterToStream sends each wrapper to typed hooks, picking the start
 * hook from the first record's type, and closes its stream at the end.
 */
using System;
using System.IO;
using System.Data;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.Wrappers;

namespace Quest.LogReader.SqlServer.PL.Export
{
    public abstract class Exporter
    {
        /// <summary>
        /// Returns the record at the given index, or null when no more records remain.
        /// </summary>
        public delegate object ExportQueryData(Int64 recordIndex);

        /// <summary>
        /// Starts at -1 so that the first NextRecord call asks for index 0.
        /// </summary>
        private Int64 m_recordIndex = -1;

        private Int64 m_recordCount;
        private ICallbackHandler m_callback;
        private ExportQueryData m_dataReader;
        private bool m_full;

        /// <summary>
        /// Last percentage reported; progress is only sent when this integer changes.
        /// </summary>
        private int m_percent;

        protected Exporter(bool full)
        {
            m_full = full;
        }

        /// <summary>
        /// The callback may be null, in which case no progress is reported and no cancel check is
        /// made.
        /// </summary>
        public void Export(Int64 recordCount, ExportQueryData dataReader, ICallbackHandler callback)
        {
            Settings.NotifyActivity("Export", (this.m_full ? "FULL, " : "SHORT, ") + this.Caption + ", " + recordCount + " row(s)");

            m_recordCount = recordCount;
            m_recordIndex = -1;
            m_callback = callback;
            m_dataReader = dataReader;

            m_percent = 0;
            if (m_callback != null)
            {
                m_callback.InitSteps(new string[] { Caption });
                m_callback.StartStep(0, Caption);
            }

            try
            {
                this.BeginExport();
                try
                {
                    this.DoExport();
                }
                finally
                {
                    this.EndExport();
                }
            }
            finally
            {
                if (m_callback != null)
                {
                    m_callback.FinishStep();
                }
                // Cleared so the exporter holds no references once the export ends.
                m_callback = null;
                m_dataReader = null;
            }
        }

        protected Int64 RecordIndex
        {
            get { return m_recordIndex; }
        }

        protected Int64 RecordCount
        {
            get { return m_recordCount; }
        }

        protected bool Full
        {
            get { return m_full; }
        }

        protected object NextRecord()
        {
            m_recordIndex++;
            object record = m_dataReader(m_recordIndex);
            if (record != null)
            {
                if (m_callback != null)
                {
                    // For example, with a count of 200, index 0 gives 0 percent and sends nothing,
                    // index 1 gives 1 percent, and index 199 gives 100.
                    if (m_recordCount >= m_recordIndex)
                    {
                        int p = (int)((m_recordIndex + 1) * 100 / m_recordCount);
                        if (p != m_percent)
                        {
                            m_percent = p;
                            m_callback.ProgressStep(m_percent);
                        }
                    }
                    // A cancel turns the record into null, so callers stop as if the data had run
                    // out.
                    if (m_callback.IsCanceled)
                    {
                        record = null;
                    }
                }
            }
            return record;
        }

        protected abstract string Caption
        {
            get;
        }

        protected abstract void BeginExport();

        protected abstract void DoExport();

        protected abstract void EndExport();
    }

    public abstract class ExporterToStream : Exporter
    {
        private Stream m_stream;

        /// <summary>
        /// The exporter takes over the stream, which EndExport closes.
        /// </summary>
        public ExporterToStream(bool full, Stream stream)
            : base(full)
        {
            m_stream = stream;
        }

        protected Stream OutStream
        {
            get { return this.m_stream; }
        }

        protected abstract void StartExportCommand();
        protected abstract void ExportCommand(CommandWrapper command);
        protected abstract void StartExportRecord();
        protected abstract void ExportRecord(RecordWrapper record);
        protected abstract void StartExportTransaction();
        protected abstract void ExportTransaction(TransactionWrapper transaction);

        protected override void BeginExport()
        {
        }

        protected override void DoExport()
        {
            try
            {
                object record = this.NextRecord();
                // When there are no records, no start hook runs and nothing is written, but
                // EndExport still closes the stream.
                if (record == null)
                {
                    return;
                }
                // The start hook is chosen once, from the first record's type; an unknown type
                // throws before anything is exported.
                if (record is CommandWrapper)
                {
                    this.StartExportCommand();
                }
                else if (record is RecordWrapper)
                {
                    this.StartExportRecord();
                }
                else if (record is TransactionWrapper)
                {
                    this.StartExportTransaction();
                }
                else
                {
                    throw new Exception(SqlServer.Settings.GetString("Error_UnrecognizedRecordType"));
                }
                // Later records whose type matches none of the three branches are skipped.
                while (record != null)
                {
                    if (record is CommandWrapper)
                    {
                        this.ExportCommand(record as CommandWrapper);
                    }
                    else if (record is RecordWrapper)
                    {
                        this.ExportRecord(record as RecordWrapper);
                    }
                    else if (record is TransactionWrapper)
                    {
                        this.ExportTransaction(record as TransactionWrapper);
                    }
                    record = this.NextRecord();
                }
            }
            catch
            {
                throw;
            }
        }

        protected override void EndExport()
        {
            // The stream is closed once and then nulled, so a second call does nothing and
            // OutStream returns null afterwards.
            if (m_stream != null)
            {
                m_stream.Close();
                m_stream = null;
            }
        }
    }
}
