/*
 * Event data that carries one ActionCode. It is set once in the constructor and exposed read-only
 * through Action, so handlers can read it but cannot replace it.
 */
namespace Quest.LogReader.SqlServer.UI
{
    #region ActionExecuteEventArgs

    /// <summary>
    /// Аргументы события обработчика выполнения действия
    /// </summary>
    public class ActionExecuteEventArgs : System.EventArgs
    {
        private ActionCode m_action;

        public ActionExecuteEventArgs(ActionCode action)
        {
            m_action = action;
        }

        public ActionCode Action
        {
            get { return m_action; }
        }
		
    }

    #endregion
}
