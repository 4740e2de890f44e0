/*
 * State shared by the TableViewWizard steps: the log reader, the table filter that TableStep sets,
 * and the view that GenerateView builds when CreateStep calls it on its worker thread.
 */
using Quest.LogReader.SqlServer.PL;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    public class WizardProperties
    {
        public WizardProperties(LogReaderSQL reader)
        {
            m_reader = reader;
        }
        public LogReaderSQL Reader
        {
            get { return m_reader; }
        }
        internal TableFilter Filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        public LogPagedViewT<LogCommand, LogLSN> View
        {
            get { return m_view; }
        }

        public void GenerateView(ICallbackHandler callback)
        {
            try
            {
                // Each call builds a new view over the reader's commands and fills it through
                // SetFilter. After a canceled run the view is cleared and View returns null.
                m_view = new LogPagedViewT<LogCommand, LogLSN>(m_reader.Commands);
                m_view.SetFilter(Filter, callback);
                if (callback.IsCanceled)
                {
					m_view.Clear();
					m_view = null;
				}
			}
            catch
            {
				// On failure the partly built view is cleared and dropped before the exception is
				// rethrown to the caller.
				m_view.Clear();
				m_view = null;
				throw;
			}
		}

        private LogReaderSQL m_reader;
        private LogPagedViewT<LogCommand, LogLSN> m_view;
        private TableFilter m_filter;
    }
}
