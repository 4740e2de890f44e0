using System.IO;
using System.Text;

namespace Quest.LogReader.SqlServer.PL.Export
{
	/// <summary>
	/// Writes comma-separated values: a header line, then one line per row. A field holding a
	/// comma, a quote or a line break is quoted, with quotes doubled.
	/// </summary>
	public class ExporterToCsv : ExporterToText
	{
		private StreamWriter m_writer;

		public ExporterToCsv(bool full, Stream stream)
			: base(full, stream)
		{
		}

		protected override string Caption
		{
			get { return Settings.GetString("Info_ExportToCsv"); }
		}

		protected override void WriteBegin(string[] fields)
		{
			m_writer = new StreamWriter(OutStream, Encoding.UTF8);
			writeLine(fields);
		}

		protected override void WriteRow(string[] fields, string[] values)
		{
			writeLine(values);
		}

		protected override void WriteEnd()
		{
			m_writer.Flush();
			m_writer = null;
		}

		private void writeLine(string[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				if (i > 0)
					m_writer.Write(',');
				string value = values[i];
				if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
					value = "\"" + value.Replace("\"", "\"\"") + "\"";
				m_writer.Write(value);
			}
			m_writer.WriteLine();
		}
	}
}
