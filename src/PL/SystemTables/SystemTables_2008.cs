/*
 * Loads the twelve system tables for this server version, one SystemTable each, and registers each
 * under its own key column. executeInitialize reads them in a fixed order and reports progress
 * after each table. It returns at the first cancellation, leaving only the tables read so far
 * registered. The column methods then read syscolpars rows by object id to build ColumnInfo_2008
 * objects. They read sysrscols rows by rowset id to add per-rowset details and narrow each
 * column's LSN window.
 */
using System;
using System.Collections.Generic;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    internal class SystemTables_2008 : SystemTables_2005
    {
        public SystemTables_2008(LogReaderSQL reader)
            : base(reader)
        {
        }

        public override int ServerVersion
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Each SystemTable constructor reads its whole table before r1 is closed. Without a
        /// callback, all twelve tables load with no progress or cancel checks.
        /// </summary>
        protected override void executeInitialize(IDatabaseReader reader, ICallbackHandler callback)
        {
            //
            //    sysschobjs
            //
            ITableDataReader r1;
            // Must equal the number of tables loaded so the last report reaches 100. Integer
            // division gives 8, 16, 25 and so on up to 12 * 100 / 12 = 100.
            int steps = 12;
            int step = 1;

            r1 = reader.OpenReader((int)SystemTableID.sys_sysschobjs);
            RegisterTable(new SystemTable(Reader.Memory, r1, "id", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysclsobjs
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysclsobjs);
            RegisterTable(new SystemTable(Reader.Memory, r1, "id", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    syscolpars
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_syscolpars);
            // Keyed by id, which getTableColumns looks up with an object id.
            RegisterTable(new SystemTable(Reader.Memory, r1, "id", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysallocunits
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysallocunits);
            RegisterTable(new SystemTable(Reader.Memory, r1, "auid", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysrowsets
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysrowsets);
            RegisterTable(new SystemTable(Reader.Memory, r1, "rowsetid", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysrscols
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysrscols);
            // Keyed by rsid, which setTableColumnsOffset looks up with a rowset id.
            RegisterTable(new SystemTable(Reader.Memory, r1, "rsid", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysobjvalues
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysobjvalues);
            RegisterTable(new SystemTable(Reader.Memory, r1, "objid", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysidxstats
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysidxstats);
            RegisterTable(new SystemTable(Reader.Memory, r1, "id", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysiscols
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysiscols);
            RegisterTable(new SystemTable(Reader.Memory, r1, "idmajor", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysscalartypes
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysscalartypes);
            RegisterTable(new SystemTable(Reader.Memory, r1, "id", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    syssingleobjrefs
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_syssingleobjrefs);
            RegisterTable(new SystemTable(Reader.Memory, r1, "depid", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
            //
            //    sysowners
            //
            r1 = reader.OpenReader((int)SystemTableID.sys_sysowners);
            RegisterTable(new SystemTable(Reader.Memory, r1, "id", true));
            r1.Close();

            if (callback != null)
            {
                callback.ProgressStep(step++ * 100 / steps);
                if (callback.IsCanceled) return;
            }
        }

        /// <summary>
        /// Returns an empty list when syscolpars was never registered, for example after
        /// initialization was canceled earlier. Otherwise it builds one ColumnInfo_2008 per row
        /// visible at lsn, copies that row's LSN window, and sorts the list with ColumnInfo's
        /// default comparer.
        /// </summary>
        protected override List<ColumnInfo> getTableColumns(LogLSN lsn, int objectId)
        {
            List<ColumnInfo> list = new List<ColumnInfo>();

            SystemTable tbl = this[(int)SystemTableID.sys_syscolpars];
            if (tbl == null)
            {
                return list;
            }

            List<SystemTableRowVersion> rows = tbl.FindRows(objectId, lsn);

            foreach (SystemTableRowVersion row in rows)
            {
                ColumnInfo col = new ColumnInfo_2008(row.Row);
                col.CreateLsn = row.CreateLsn;
                col.DeleteLsn = row.DeleteLsn;
                list.Add(col);
            }

            list.Sort();
            return list;
        }

        /// <summary>
        /// Does nothing when sysrscols is missing. Every element of columns is cast to
        /// ColumnInfo_2008, so any other ColumnInfo type throws InvalidCastException.
        /// </summary>
        protected override void setTableColumnsOffset(LogLSN lsn, long rowsetid, ColumnInfo[] columns)
        {
            SystemTable tbl = this[(int)SystemTableID.sys_sysrscols];
            if (tbl == null)
            {
                return;
            }

            List<SystemTableRowVersion> rows = tbl.FindRows(rowsetid, lsn);

            foreach (SystemTableRowVersion row in rows)
            {
                // Matches each visible sysrscols row to the column whose Id equals its rscolid.
                // Rows with no matching column are skipped.
                int rscolid = Convert.ToInt32(row.Row["rscolid"]);
                foreach (ColumnInfo c in columns)
                {
                    ColumnInfo_2008 col = (ColumnInfo_2008)c;

                    if (col.Id == rscolid)
                    {
                        col.SetRscolInfo(row.Row);

                        // Narrows the column's window to the overlap with the rscols row. A column
                        // from 100 to MaxValue and a row from 120 to 500 give 120 to 500.
                        if (col.CreateLsn < row.CreateLsn)
                        {
                            col.CreateLsn = row.CreateLsn;
                        }

                        if (col.DeleteLsn > row.DeleteLsn)
                        {
                            col.DeleteLsn = row.DeleteLsn;
                        }
                        // Only the first column with a matching Id is updated for each row.
                        break;
                    }
                }
            }
        }
    }
}
