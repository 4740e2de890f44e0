#region Using directives

using System.Windows.Forms;
using System.ComponentModel;

using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.TreeObjects;

#endregion

namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	///	Client area control for common tasks mode.
	/// </summary>
	public class ModeRootActiveControl : ModesContainerControl
	{
		#region Fields (7)

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private ModeRootWelcomeControl m_modeRootWelcome;
		private ModeRootTasksControl m_modeRootTasks;
		private ModeServerGroupTasksControl m_modeGroupTasks;
		private ModeServerTasksControl m_modeServerTasks;
		private ModeDatabaseTasksControl m_modeDatabaseTasks;
        /// <summary>
        /// Log pages kept apart from the fixed task pages so that they can all be shown or hidden
        /// together when a log opens or closes.
        /// </summary>
        private System.Collections.Generic.List<IModeHandler> m_logPages = new System.Collections.Generic.List<IModeHandler>();
		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public ModeRootActiveControl()
		{
			// Required initialization
			InitializeComponent();

			// Runs the close reset once at construction so the log pages start hidden until a
			// reader is supplied.
			ResetData(null, ResetDataReason.Close);
		}

		#endregion Constructors 

		#region Methods (8) 

		// Public Methods (4) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// Protected Methods (1) 

		protected override void registerModes()
		{
			// Иницализация видимых контролов
			m_modeRootWelcome = new ModeRootWelcomeControl();
			// Fields are filled before any addMode call because ChangeNode later switches
			// visibility through these references.
			m_modeRootTasks = new ModeRootTasksControl();
			m_modeGroupTasks = new ModeServerGroupTasksControl();
			m_modeServerTasks = new ModeServerTasksControl();
			m_modeDatabaseTasks = new ModeDatabaseTasksControl();

			// Добавление закладок

			addMode(m_modeRootWelcome);			// Первая закладка всегда, самая верхняя в дереве
			addMode(m_modeRootTasks);

			addMode(m_modeGroupTasks);
			addMode(m_modeServerTasks);
			addMode(m_modeDatabaseTasks);

            // Unlike the other container, the summary page here is built with the true constructor
            // argument, and any exception is left to propagate.
            m_logPages.Add(new ModeLogSummaryControl(true));
            m_logPages.Add(new ModeLoadAnalisysControl());
            m_logPages.Add(new ModeLogDMLControl());
            m_logPages.Add(new ModeLogFullControl());
            m_logPages.Add(new ModeLogTRNControl());
            // Added after the task pages, so log tabs always follow them.
            foreach (IModeHandler newPageMode in m_logPages)
            {
                addMode(newPageMode);
            }
		}

		// Private Methods (3) 

		#region ComponentDesigner

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ModeRootControl
			// 
			this.Name = "ModeRootControl";
			this.ResumeLayout(false);
		}

		#endregion

		#region Locale

		#region ValidateAction

		public override bool ConnectionNeed
		{
			// The root container works without a connection; pages inside it make their own
			// choice.
			get { return false; }
		} // ConnectionNeed

		#endregion ValidateAction

		#region changeMode, getShowMode

		protected override void changeMode(IModeHandler realMode)
		{
			// Сюда будет попадать при ContextAction == AC_MODE
			//
			base.changeMode(realMode);
		} // changeMode

		protected override IModeHandler getShowMode(IModeHandler realMode)
		{
			// No substitution: the requested page is shown as is.
			return realMode;	// Ok
		} // getShowMode

		#endregion changeMode, getShowMode

		#endregion Locale

		#region Objects - Actions

		/// <summary>
		/// Переопределен для обеспечения корректного переключения панелей задач
		/// при обновлениии дерева или открытии монитора.
		/// </summary>
		///
		public override void ChangeNode(TreeNode node)
		{
			// Layout is held during the five visibility changes and released in finally, so an
			// exception cannot leave it suspended.
			beginUpdate();			// Save layout
			try
			{
				// Order matters only if node types derive from one another; any node that matches
				// none of the first three, null included, shows the database tasks page.
				if (node is RootNode)
				{
					// Корневой узел
					//
					setModeVisible(m_modeRootWelcome,			true);
					setModeVisible(m_modeRootTasks,				true);
					setModeVisible(m_modeGroupTasks,			false);
					setModeVisible(m_modeServerTasks,			false);
					setModeVisible(m_modeDatabaseTasks,			false);
				}
				else if (node is ServerGroupNode)
				{
					// Группа серверов
					//
					setModeVisible(m_modeRootWelcome,			false);
					setModeVisible(m_modeRootTasks,				false);
					setModeVisible(m_modeGroupTasks,			true);
					setModeVisible(m_modeServerTasks,			false);
					setModeVisible(m_modeDatabaseTasks,			false);
				}
				else if (node is ServerNode)
				{
					// Сервер
					//
					setModeVisible(m_modeRootWelcome,			false);
					setModeVisible(m_modeRootTasks,				false);
					setModeVisible(m_modeGroupTasks,			false);
					setModeVisible(m_modeServerTasks,			true);
					setModeVisible(m_modeDatabaseTasks,			false);
				}
				else
				{
					// Все остальное
					setModeVisible(m_modeRootWelcome,			false);
					setModeVisible(m_modeRootTasks,				false);
					setModeVisible(m_modeGroupTasks,			false);
					setModeVisible(m_modeServerTasks,			false);
					setModeVisible(m_modeDatabaseTasks,			true);
				}
			}
			finally
			{
				endUpdate();
			}			

			// Навигация осуществляется после всех операций
			base.ChangeNode(node);
		} // ChangeNode

		#endregion Objects - Actions

        public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
        {
            // On dispose the pages are left alone, since toggling visibility on controls being
            // torn down serves no purpose.
            if (reason != ResetDataReason.Dispose)
            {
                beginUpdate();			// Save layout
                try
                {
                    foreach (IModeHandler m in m_logPages)
                    {
                        // Every log page follows one rule: shown when a reader is open, hidden
                        // when it is null.
                        setModeVisible(m, (reader != null));
                    }
                }
                finally
                {
                    endUpdate();
                }
            }
            // Base reset always runs, for every reason, after the visibility pass.
            base.ResetData(reader, reason);
        } // ResetData
		#endregion Methods 
	} // class ModeRootActiveControl
} // Quest.LogReader.SqlServer.UI.Modes
