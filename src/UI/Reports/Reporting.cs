/*
 * Opens print previews and writes grid contents to CSV, HTML or XML files. The three Show methods
 * build a report, fill it and open its preview: PageReport for a picture of a control, and
 * GridReport for a grid or for a field map with a list. ExportTo picks one writer by format. Each
 * writer reads the grid's main view as a GridView, applies the same column test to the header and
 * every row, and writes display text rather than raw values. Every writer reports progress through
 * an optional callback in the same way, and its finally block closes the file and finishes the
 * step, even on cancel or error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using DevExpress.XtraReports.UI;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Reports
{
    public class Reporting
    {
        public enum ExportFormat
        {
            Csv,
            Html,
            Xml,
            Database
        }

        public static void ShowImageReport(string caption, Control control)
        {
            var report = new PageReport();
            report.InitializeReport(control, caption);
            report.ShowPreviewDialog();
        }

        public static void ShowGridReport(string caption, GridControl grid)
        {
            var report = new GridReport();
            report.InitializeReport(grid, caption);
            report.ShowPreviewDialog();
        }

        public static void ShowCustomReport(string caption, Dictionary<string, string> fields, System.Collections.IList datasource)
        {
            var report = new GridReport();
            report.InitializeReport(caption, fields, datasource);
            report.ShowPreviewDialog();
        }

        public static void ExportTo(GridControl grid, ExportFormat format, string filePath, ICallbackHandler progress)
        {
            switch (format)
            {
                case ExportFormat.Csv:
                    exportCsv(grid, filePath, progress);
                    break;
                case ExportFormat.Html:
                    exportHtm(grid, filePath, progress);
                    break;
                case ExportFormat.Xml:
                    exportXml(grid, filePath, progress);
                    break;
                // Database and any unknown value end here, so no file is created and no progress
                // is reported.
                default:
                    break;
            }
        }

        private static void exportCsv(GridControl grid, string filePath, ICallbackHandler progress)
        {
            // The callback gets one named step, and every later ProgressStep percentage belongs to
            // that step.
            if (progress != null)
            {
                progress.InitSteps(new string[] { Settings.GetString("Info_ExportToCsv") });
                progress.StartStep(0, Settings.GetString("Info_ExportToCsv"));
            }
            int lastStep = 0;
            // The cast needs the main view to be a GridView; any other view type throws before the
            // file is opened.
            GridView view = (GridView)grid.MainView;
            // File.CreateText writes UTF-8 and replaces any file already at filePath.
            StreamWriter sw = File.CreateText(filePath);

            try
            {
                int i = 0;
                foreach (GridColumn col in view.Columns)
                {
                    // Only columns with a VisibleIndex of 0 or more that are not fixed to the left
                    // are written. They follow the order of view.Columns, not VisibleIndex. Header
                    // and rows use the same test, so the fields line up.
                    if (col.VisibleIndex >= 0 && col.Fixed != FixedStyle.Left)
                    {
                        if (i > 0)
                        {
                            // Fields are separated by semicolons, not commas.
                            sw.Write(';');
                        }
                        sw.Write(col.Caption);
                        i++;
                    }
                }
                sw.WriteLine();
                // Rows are read by handle from 0 to DataRowCount - 1, and each line, header
                // included, ends with WriteLine.
                for (int row = 0; row < view.DataRowCount; row++)
                {
                    i = 0;
                    foreach (GridColumn col in view.Columns)
                    {
                        if (col.VisibleIndex >= 0 && col.Fixed != FixedStyle.Left)
                        {
                            if (i > 0)
                            {
                                sw.Write(';');
                            }
                            string value = view.GetRowCellDisplayText(row, col);
                            // The quoting test runs on the original text, before line breaks and
                            // quotes are rewritten. Example: say "hi" becomes "say ""hi""", with
                            // each inner quote doubled and the field wrapped. CRLF inside a value
                            // is shortened to LF.
                            bool isComa = (value.IndexOfAny(new char[] { ';', '\r', '\n', '"' }) >= 0);
                            value = value.Replace(Environment.NewLine, "\n");
                            value = value.Replace("\"", "\"\"");
                            if (isComa)
                            {
                                sw.Write('"');
                            }
                            sw.Write(value);
                            if (isComa)
                            {
                                sw.Write('"');
                            }
                            i++;
                        }
                    }
                    sw.WriteLine();
                    if (progress != null)
                    {
                        // The percentage is reported only when it changes. Example: with 250 rows,
                        // row 125 gives 50. It stops at 99 because row < DataRowCount. An empty grid
                        // never enters the loop, so there is no division by zero.
                        int step = row * 100 / view.DataRowCount;
                        if (step != lastStep)
                        {
                            lastStep = step;
                            progress.ProgressStep(lastStep);
                        }
                        // Cancel is checked only after a whole row is written, so the file ends on
                        // a complete line.
                        if (progress.IsCanceled)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                sw.Close();
                if (progress != null)
                {
                    progress.FinishStep();
                }
            }
        }

        private static void exportHtm(GridControl grid, string filePath, ICallbackHandler progress)
        {
            if (progress != null)
            {
                progress.InitSteps(new string[] { Settings.GetString("Info_ExportToHtm") });
                progress.StartStep(0, Settings.GetString("Info_ExportToHtm"));
            }
            int lastStep = 0;
            GridView view = (GridView)grid.MainView;
            StreamWriter sw = File.CreateText(filePath);

            try
            {
                // Borders come from the right and bottom of TABLE plus the top and left of each
                // cell, so neighbouring cells share single lines instead of doubled ones.
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<style>");
                sw.WriteLine("	TABLE { BORDER-RIGHT: gray 1px solid; BORDER-BOTTOM: gray 1px solid }");
                sw.WriteLine("	TD { BORDER-TOP: gray 1px solid; BORDER-LEFT: gray 1px solid }");
                sw.WriteLine("	TH { BORDER-TOP: gray 1px solid; BORDER-LEFT: gray 1px solid; COLOR: white; BACKGROUND-COLOR: #89b6e0 }");
                sw.WriteLine("</style>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");
                sw.WriteLine("<table width=\"100%\" cellSpacing=\"0\" cellPadding=\"0\">");

                sw.WriteLine("<tr>");
                foreach (GridColumn col in view.Columns)
                {
                    if (col.VisibleIndex >= 0 && col.Fixed != FixedStyle.Left)
                    {
                        sw.WriteLine("<th>" + col.Caption + "</th>");
                    }
                }
                sw.WriteLine("</tr>");
                for (int row = 0; row < view.DataRowCount; row++)
                {
                    sw.WriteLine("<tr>");
                    foreach (GridColumn col in view.Columns)
                    {
                        if (col.VisibleIndex >= 0 && col.Fixed != FixedStyle.Left)
                        {
                            // Values are trimmed. An empty cell gets &nbsp; so it still shows its
                            // borders. '&' is escaped first so the entities added for '<' and '>'
                            // are not escaped again.
                            string value = view.GetRowCellDisplayText(row, col).Trim();
                            if (value == string.Empty)
                            {
                                value = "&nbsp;";
                            }
                            else
                            {
                                value = value.Replace("&", "&amp;");
                                value = value.Replace("<", "&lt;");
                                value = value.Replace(">", "&gt;");
                            }
                            sw.WriteLine("<td>" + value + "</td>");
                        }
                    }
                    sw.WriteLine("</tr>");
                    if (progress != null)
                    {
                        // Progress and cancel follow the CSV export: a percentage only when it
                        // changes, and a cancel check after each finished row.
                        int step = row * 100 / view.DataRowCount;
                        if (step != lastStep)
                        {
                            lastStep = step;
                            progress.ProgressStep(lastStep);
                        }
                        if (progress.IsCanceled)
                        {
                            break;
                        }
                    }
                }
                // The closing tags come after the loop, so even a cancelled export is a complete
                // HTML page.
                sw.WriteLine("</table>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
            }
            finally
            {
                sw.Close();
                if (progress != null)
                {
                    progress.FinishStep();
                }
            }
        }

        private static void exportXml(GridControl grid, string filePath, ICallbackHandler progress)
        {
            if (progress != null)
            {
                progress.InitSteps(new string[] { Settings.GetString("Info_ExportToXml") });
                progress.StartStep(0, Settings.GetString("Info_ExportToXml"));
            }
            int lastStep = 0;
            GridView view = (GridView)grid.MainView;
            // XmlWriter.Create with no settings writes UTF-8 and overwrites an existing file.
            XmlWriter writer = XmlWriter.Create(filePath);

            try
            {
                writer.WriteStartDocument();
                // One Records root holds a Record element per row, with one child element per
                // written column whose text the writer escapes.
                writer.WriteStartElement("Records");
                for (int row = 0; row < view.DataRowCount; row++)
                {
                    writer.WriteStartElement("Record");
                    foreach (GridColumn col in view.Columns)
                    {
                        if (col.VisibleIndex >= 0 && col.Fixed != FixedStyle.Left)
                        {
                            // Trim drops leading and trailing white space, as the HTML export
                            // does; the CSV export keeps it.
                            string field = view.GetRowCellDisplayText(row, col).Trim();
                            // Cause the caption can contains spaces, we have to replace they with underline.
                            writer.WriteStartElement(XmlConvert.EncodeLocalName(col.Caption.Replace(" ", "_").Replace("/", "_")));
                            writer.WriteValue(field);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    if (progress != null)
                    {
                        int step = row * 100 / view.DataRowCount;
                        if (step != lastStep)
                        {
                            lastStep = step;
                            progress.ProgressStep(lastStep);
                        }
                        if (progress.IsCanceled)
                        {
                            break;
                        }
                    }
                }
                // Root and document are closed after the loop, so a cancelled export is still
                // well-formed XML.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                writer.Close();
                if (progress != null)
                {
                    progress.FinishStep();
                }
            }
        }
    }
}
