/*
 * Lays out the text rows from ExporterToText as an HTML page. The base calls WriteBegin once with
 * the column names, WriteRow for each record and WriteEnd once at the close; the three share the
 * writer that WriteBegin opens over OutStream.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Quest.LogReader.SqlServer.PL.Export
{
	/// <summary>
	/// Writes an HTML page with one table: a header row of field names, then one row per record.
	/// Values are HTML-encoded; an empty cell gets &amp;nbsp; so it still shows its borders.
	/// </summary>
	public class ExporterToHtm : ExporterToText
	{
		private StreamWriter m_writer;

		public ExporterToHtm(bool full, Stream stream)
			: base(full, stream)
		{
		}

		protected override string Caption
		{
			get { return Settings.GetString("Info_ExportToHtm"); }
		}

		protected override void WriteBegin(string[] fields)
		{
			// WriteEnd only flushes this writer and drops it; it does not dispose it.
			m_writer = new StreamWriter(OutStream, Encoding.UTF8);
			m_writer.WriteLine("<html>");
			m_writer.WriteLine("<head>");
			m_writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
			m_writer.WriteLine("<style>");
			m_writer.WriteLine("	TABLE { BORDER-RIGHT: gray 1px solid; BORDER-BOTTOM: gray 1px solid }");
			// pre-wrap keeps the line breaks and runs of spaces in values, such as multi-line
			// scripts, inside the cells.
			m_writer.WriteLine("	TD { BORDER-TOP: gray 1px solid; BORDER-LEFT: gray 1px solid; WHITE-SPACE: pre-wrap }");
			m_writer.WriteLine("	TH { BORDER-TOP: gray 1px solid; BORDER-LEFT: gray 1px solid; COLOR: white; BACKGROUND-COLOR: #89b6e0 }");
			m_writer.WriteLine("</style>");
			m_writer.WriteLine("</head>");
			m_writer.WriteLine("<body>");
			m_writer.WriteLine("<table width=\"100%\" cellSpacing=\"0\" cellPadding=\"0\">");
			writeRow("th", fields);
		}

		protected override void WriteRow(string[] fields, string[] values)
		{
			writeRow("td", values);
		}

		protected override void WriteEnd()
		{
			m_writer.WriteLine("</table>");
			m_writer.WriteLine("</body>");
			m_writer.WriteLine("</html>");
			m_writer.Flush();
			// WriteBegin creates a new writer for the next export.
			m_writer = null;
		}

		private void writeRow(string tag, string[] values)
		{
			m_writer.WriteLine("<tr>");
			foreach (string value in values)
				m_writer.WriteLine("<" + tag + ">" + (value.Length == 0 ? "&nbsp;" : WebUtility.HtmlEncode(value)) + "</" + tag + ">");
			m_writer.WriteLine("</tr>");
		}
	}
}
