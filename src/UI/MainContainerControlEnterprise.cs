/*
 * Puts a server tree panel and a splitter beside the base container and turns tree events into the
 * base class's mode and node switching. The constructor registers the root mode with the base
 * class. Outside design mode it then builds the tree, wires its events and selects the root. A
 * mode change from the tree is vetoed when the shown mode refuses to hide; otherwise the mode and
 * then the node change. ResetData, SaveVision and LoadVision pass through the tree and each
 * non-null mode handler before reaching the base class. Exceptions thrown while the constructor
 * builds things are logged instead of rethrown.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.PL.TreeObjects;

namespace Quest.LogReader.SqlServer.UI
{
	public class MainContainerControlEnterprise : MainContainerControl
	{
		private System.Windows.Forms.Panel m_pnlServers;
		private System.Windows.Forms.Splitter m_splitter;
		private System.ComponentModel.Container components = null;

		private ServerTreeControl m_ctrlServers;

		/// <summary>
		/// Tracks the ShowMenu state; it starts true because the panel and splitter start visible.
		/// </summary>
		private bool m_menuVisible = true;

		/// <summary>
		/// These handlers are private and only m_rootMode is assigned in this class, so the other
		/// three stay null and every null check below skips them.
		/// </summary>
		private IModeHandler m_rootMode;
		private IModeHandler m_groupMode;
		private IModeHandler m_serverMode;
		private IModeHandler m_databaseMode;

		public MainContainerControlEnterprise()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Sending the splitter and then the panel to the back of the z-order makes docking lay
			// out the panel first and the splitter second, before the other child controls.
			m_splitter.SendToBack();
			m_pnlServers.SendToBack();
			try
			{
				// If the handler's constructor throws, m_rootMode stays null and that null is what
				// gets registered with the tree below.
				m_rootMode = new ModeRootActiveControl();
				addMode(m_rootMode);
			}
			catch(Exception ex)
			{
				Settings.WriteLog(ex, false);
			}

			if (!this.DesignMode)
			{
				try
				{
					// The tree fills the panel, so MenuWidth and ShowMenu size and hide it through
					// the panel.
					m_ctrlServers = new Quest.LogReader.SqlServer.UI.Controls.ServerTreeControl();
					m_ctrlServers.Dock = System.Windows.Forms.DockStyle.Fill;
					m_pnlServers.Controls.Add(m_ctrlServers);
					
					// The same root handler serves every tree level, which matches getShowMode
					// always returning it.
					m_ctrlServers.RegisterRootMode(m_rootMode);
					m_ctrlServers.RegisterServerGroupMode(m_rootMode);
					m_ctrlServers.RegisterServerMode(m_rootMode);
					m_ctrlServers.RegisterDatabaseMode(m_rootMode);
					
					// These three subscriptions are removed again in Dispose.
					m_ctrlServers.ActionExecute += new ActionExecuteEventHandler(m_actionExecute);
					m_ctrlServers.ModeChanging += new ModeChangingEventHandler(m_ctrlServers_ModeChanging);
					m_ctrlServers.NodeChanged += new NodeChangedEventHandler(m_ctrlServers_NodeChanged);

					// Called after the handlers are attached, so events raised by the initial
					// selection reach this control.
					m_ctrlServers.SelectRoot();
				}
				catch(Exception ex)
				{
					Settings.WriteLog(ex, false);
				}
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (m_ctrlServers != null)
				{
					m_ctrlServers.ActionExecute -= new ActionExecuteEventHandler(m_actionExecute);
					m_ctrlServers.ModeChanging -= new ModeChangingEventHandler(m_ctrlServers_ModeChanging);
					m_ctrlServers.NodeChanged -= new NodeChangedEventHandler(m_ctrlServers_NodeChanged);
				}

				// Handlers that are currently child controls are disposed with the Controls
				// collection by base.Dispose, so only detached handlers are disposed here.
				if (m_rootMode != null && !Controls.Contains(m_rootMode as System.Windows.Forms.Control))
					(m_rootMode as System.Windows.Forms.Control).Dispose();
				if (m_groupMode != null && !Controls.Contains(m_groupMode as System.Windows.Forms.Control))
					(m_groupMode as System.Windows.Forms.Control).Dispose();
				if (m_serverMode != null && !Controls.Contains(m_serverMode as System.Windows.Forms.Control))
					(m_serverMode as System.Windows.Forms.Control).Dispose();
				if (m_databaseMode != null && !Controls.Contains(m_databaseMode as System.Windows.Forms.Control))
					(m_databaseMode as System.Windows.Forms.Control).Dispose();

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Quest.LogReader.SqlServer.UI.MainContainerControlEnterprise));
			this.m_pnlServers = new System.Windows.Forms.Panel();
			this.m_splitter = new System.Windows.Forms.Splitter();
			this.SuspendLayout();
			// 
			// m_pnlServers
			// 
			resources.ApplyResources(this.m_pnlServers, "m_pnlServers");
			this.m_pnlServers.Name = "m_pnlServers";
			this.m_pnlServers.Resize += new System.EventHandler(this.m_leftMenuControl_Resize);
			// 
			// m_splitter
			// 
			resources.ApplyResources(this.m_splitter, "m_splitter");
			this.m_splitter.Name = "m_splitter";
			this.m_splitter.TabStop = false;
			// 
			// MainContainerControlEnterprise
			// 
			this.Controls.Add(this.m_splitter);
			this.Controls.Add(this.m_pnlServers);
			resources.ApplyResources(this, "$this");
			this.Name = "MainContainerControlEnterprise";
			this.Controls.SetChildIndex(this.m_pnlServers, 0);
			this.Controls.SetChildIndex(this.m_splitter, 0);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Backing delegate for InternalResize, raised whenever the servers panel resizes.
		/// </summary>
		event System.EventHandler e_internalResize;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int MenuWidth 
		{
			get 
			{
				return m_pnlServers.Width;
			}
			set 
			{
				m_pnlServers.Width = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool ShowMenu 
		{
			get 
			{
				return m_menuVisible;
			}
			set 
			{
				// Acts only on a real change. Suspending layout lets both visibility changes cost
				// a single layout pass. The splitter is shown after the panel and hidden before
				// it, so it is never visible on its own.
				if (value != m_menuVisible) 
				{
					SuspendLayout();
					try 
					{
						if (value) 
						{
							m_pnlServers.Show();
							m_splitter.Show();
						} 
						else 
						{
							m_splitter.Hide();
							m_pnlServers.Hide();
						}
						// The flag is updated only after the show or hide calls return without
						// throwing.
						m_menuVisible = value;
					} 
					finally 
					{
						ResumeLayout();
					}
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool ShowFavorites
		{
			get
			{
				// Forwards to the tree, which exists only if the constructor created it outside
				// design mode.
				return m_ctrlServers.ShowFavorites;
			}
			set
			{
				m_ctrlServers.ShowFavorites = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public override System.Windows.Forms.TreeNode CurrentNode
		{
			get
			{
				return m_ctrlServers.CurrentNode;
			}
			set
			{
				m_ctrlServers.CurrentNode = value;
			}
		}

		public override bool IsActiveNode
		{
			get
			{
				// True whenever the base class holds a log reader, whatever node is selected.
				return LogReader != null;
			}
		}

		public override void SetMode(string modeName)
		{
			// Compares names case-insensitively through ToLower and takes the first non-null
			// handler that matches; for example, "ROOT" matches a ModeName of "Root". A name that
			// matches no handler goes to the base class.
			if (m_rootMode != null && m_rootMode.ModeName.ToLower() == modeName.ToLower())
				RealMode = m_rootMode;
			else if (m_groupMode != null && m_groupMode.ModeName.ToLower() == modeName.ToLower())
				RealMode = m_groupMode;
			else if (m_serverMode != null && m_serverMode.ModeName.ToLower() == modeName.ToLower())
				RealMode = m_serverMode;
			else if (m_databaseMode != null && m_databaseMode.ModeName.ToLower() == modeName.ToLower())
				RealMode = m_databaseMode;
			else
				base.SetMode(modeName);
		}

		protected override bool executeAction(ActionCode action)
		{
			// The base class gets first refusal; the tree sees only actions the base did not
			// handle, and a tree exception is logged and reported as false.
			if (base.executeAction(action))
				return true;
			try
			{
				return m_ctrlServers.ExecuteAction(action);
			}
			catch(Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
			return false;
		}

		public event System.EventHandler InternalResize
		{
			add
			{
				e_internalResize += value;
			}
			remove
			{
				e_internalResize -= value;
			}
		}

		protected override PL.ConnectParams getConnectParams()
		{
			// Connection parameters follow the tree's current selection.
			return m_ctrlServers.GetConnectParams();
		}

		protected virtual void OnInternalResize(System.EventArgs e)
		{
			if (e_internalResize != null)
				e_internalResize(this, e);
		}

		protected override void ScaleCore(float dx, float dy)	
		{
			// The servers panel is scaled explicitly before the base scaling runs.
			m_pnlServers.Scale(new System.Drawing.SizeF( dx, dy ) );
			base.ScaleCore(dx, dy);
		}


		protected override IModeHandler getShowMode(IModeHandler realMode)
		{
			// The root handler is shown for every real mode.
			return m_rootMode;
		}

		private void m_ctrlServers_ModeChanging(object sender, ModeChangingEventArgs e)
		{
			// HideControl is asked only when the handler actually changes; if it returns false the
			// tree's change is cancelled. Otherwise the mode switches first and the node second,
			// using the tree's current node.
			if (ShowMode != null && e.OldHandler != e.NewHandler && !ShowMode.HideControl()) 
			{
				e.Cancel = true;
				return;
			}
			changeMode(e.NewHandler);
			ChangeNode(m_ctrlServers.CurrentNode);
		}

		private void m_ctrlServers_NodeChanged(object sender, NodeChangedEventArgs e)
		{
			ChangeNode(e.Node);
		}

		private void m_leftMenuControl_Resize(object sender, System.EventArgs e)
		{
			// Any panel resize is reported as InternalResize with empty arguments.
			OnInternalResize(System.EventArgs.Empty);
		}

		private void m_actionExecute(object sender, ActionExecuteEventArgs e)
		{
			// Actions raised by the tree go back through the public ExecuteAction path.
			ExecuteAction(e.Action);
		}

		public override void ResetData(PL.LogReaderSQL reader, ResetDataReason reason)
		{
			// Handlers reset first; the tree receives the new reader except on Refresh, and the
			// base class resets last.
			if (m_rootMode != null)
				m_rootMode.ResetData(reader,reason);
			if (m_groupMode != null)
				m_groupMode.ResetData(reader,reason);
			if (m_serverMode != null)
				m_serverMode.ResetData(reader,reason);
			if (m_databaseMode != null)
				m_databaseMode.ResetData(reader,reason);
			if (reason != ResetDataReason.Refresh)
				m_ctrlServers.SetLogReader(reader);

			base.ResetData(reader, reason);
		}

		public override void SaveVision()
		{
			// Saves the tree first, then each non-null handler, then the base class; LoadVision
			// below uses the same order.
			m_ctrlServers.SaveVision();
			if (m_rootMode != null)
				m_rootMode.SaveVision();
			if (m_groupMode != null)
				m_groupMode.SaveVision();
			if (m_serverMode != null)
				m_serverMode.SaveVision();
			if (m_databaseMode != null)
				m_databaseMode.SaveVision();

			base.SaveVision();
		}

		public override void LoadVision()
		{
			m_ctrlServers.LoadVision();
			if (m_rootMode != null)
				m_rootMode.LoadVision();
			if (m_groupMode != null)
				m_groupMode.LoadVision();
			if (m_serverMode != null)
				m_serverMode.LoadVision();
			if (m_databaseMode != null)
				m_databaseMode.LoadVision();

			base.LoadVision();
		}
	}
}
