using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI
{
    #region ModeChangingEventArgs

    /// <summary>
    /// Аргументы обработчика события, срабатывающего при смене обработчика режима Log Reader-а
    /// </summary>
    public class ModeChangingEventArgs : System.EventArgs
    {
        private IModeHandler m_oldHandler;
        private IModeHandler m_newHandler;
        private bool m_cancel;

        public ModeChangingEventArgs(IModeHandler oldHandler, IModeHandler newHandler)
        {
            m_oldHandler = oldHandler;
            m_newHandler = newHandler;
            // Cancel starts false. A subscriber sets it to true to keep the new handler from being
            // installed.
            m_cancel = false;
        }

        /// <summary>
        /// Предыдущий обработчик режима Log Reader-а
        /// </summary>
        public IModeHandler OldHandler
        {
            get { return m_oldHandler; }
        }

        /// <summary>
        /// Устанавливаемый обработчик режима Log Reader-а
        /// </summary>
        public IModeHandler NewHandler
        {
            get { return m_newHandler; }
        }

        /// <summary>
        /// Значение, которое указывает, что операция по установке нового обработчика должна быть отменена
        /// </summary>
        public bool Cancel
        {
            get { return m_cancel; }
            // The setter is public so any subscriber can veto. The last value written is the one
            // left when the handlers finish.
            set { m_cancel = value; }
        }
    }

    #endregion
}
