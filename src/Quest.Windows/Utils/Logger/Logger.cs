using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Quest.Windows.Utils.Logger
{
	/// <summary>
	/// Appends an application's log entries, one line each (time, severity, thread, text), to a
	/// log file, and passes them to Trace as well. Safe to use from several threads.
	/// </summary>
	public class Logger
	{
		private readonly string m_appName;
		private readonly string m_fileName;
		private readonly object m_sync = new object();

		private Logger(string appName, string fileName)
		{
			m_appName = appName;
			m_fileName = fileName;
		}

		/// <summary>
		/// Creates the logger of an application writing to fileName.
		/// </summary>
		public static Logger New(string appName, string fileName)
		{
			return new Logger(appName, fileName);
		}

		public void Write(string message, SeverityLevels level)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}", DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, message);
			Trace.WriteLine(line, m_appName);
			lock (m_sync)
			{
				try
				{
					File.AppendAllText(m_fileName, line + Environment.NewLine);
				}
				catch (IOException)
				{
					// The entry stays in the trace only when the file cannot be written.
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		/// <summary>
		/// Logs the exception with its inner exceptions and stack as an error; showMessage also
		/// tells the user its message.
		/// </summary>
		public void Write(Exception ex, bool showMessage)
		{
			Write(ex.ToString(), SeverityLevels.Error);
			if (showMessage)
				MessageBox.Show(ex.Message, m_appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
