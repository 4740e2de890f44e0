using System.IO;
using System.Text;
using System.Xml;

namespace Quest.LogReader.SqlServer.PL.Export
{
	/// <summary>
	/// Writes an XML document: a Records element holding one Record element per row, with one
	/// child element per field. The writer escapes the values.
	/// </summary>
	public class ExporterToXml : ExporterToText
	{
		private XmlWriter m_writer;

		public ExporterToXml(bool full, Stream stream)
			: base(full, stream)
		{
		}

		protected override string Caption
		{
			get { return Settings.GetString("Info_ExportToXml"); }
		}

		protected override void WriteBegin(string[] fields)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			settings.Indent = true;
			settings.CloseOutput = false;
			m_writer = XmlWriter.Create(OutStream, settings);
			m_writer.WriteStartDocument();
			m_writer.WriteStartElement("Records");
		}

		protected override void WriteRow(string[] fields, string[] values)
		{
			m_writer.WriteStartElement("Record");
			for (int i = 0; i < fields.Length; i++)
				m_writer.WriteElementString(fields[i], values[i]);
			m_writer.WriteEndElement();
		}

		protected override void WriteEnd()
		{
			m_writer.WriteEndElement();
			m_writer.WriteEndDocument();
			m_writer.Close();
			m_writer = null;
		}
	}
}
