/*
 * Event data for log messages, built either from an exception or from an explicit severity and
 * text. Handled is the only writable member, so handlers can mark the event as dealt with.
 */
using System;

namespace Quest.LogReader.SqlServer
{
    public class LogEventArgs : EventArgs
    {
        private bool m_showBandle;
        private LogSeverityLevel m_severity;
        private Exception m_exception;
        private string m_message;
        private bool m_handled;

        /// <summary>
        /// ex must be non-null because its Message is read right away; severity is fixed to Error.
        /// </summary>
        public LogEventArgs(Exception ex, bool showBundle)
        {
            m_exception = ex;
            m_message = ex.Message;
            m_severity = LogSeverityLevel.Error;
            m_showBandle = showBundle;
        }

        /// <summary>
        /// On this path Exception stays null and ShowBandle is always false.
        /// </summary>
        public LogEventArgs(LogSeverityLevel severity, string message)
        {
            m_exception = null;
            m_message = message;
            m_severity = severity;
            m_showBandle = false;
        }

        public bool ShowBandle
        {
            get { return m_showBandle; }
        }
        
        public LogSeverityLevel Severity
        {
            get { return m_severity; }
        }
        
        public Exception Exception
        {
            get { return m_exception; }
        }
        
        public string Message
        {
            get { return m_message; }
        }

        public bool Handled
        {
            get { return m_handled; }
            set { m_handled = value; }
        }
    }
}
