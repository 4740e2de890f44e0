/*
 * Shows a single fixed node and a single mode: a FavoriteNode labelled with the application name
 * and a CD handler registered through addMode together with a welcome control. The RealMode and
 * CurrentNode setters ignore assignments, so the base class always sees this root mode and root
 * node. ResetData relabels the node from the reader after the base class resets. Connection
 * parameters come from SetConnection, then from the base class, then from the first registered
 * server.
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
	public class MainContainerControlForCD : MainContainerControl
	{
		private System.ComponentModel.Container components = null;

		private TreeNode m_rootNode;
		private IModeHandler m_rootMode;
		private PL.ConnectParams m_connectParams;

		public MainContainerControlForCD()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			m_rootNode = new FavoriteNode();
			m_rootNode.Text = Settings.AppName;
			try
			{	
				m_rootMode = new ModeCDActiveControl();
				// The welcome control is passed with the root handler; if either constructor
				// throws, the exception is logged and m_rootMode may stay null.
				addMode(m_rootMode, new ModeCDWelcomeControl(true));
			}
			catch(Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
			
			// Calling base.RealMode bypasses the ignoring setter below, so this is the assignment
			// that reaches the base class.
			base.RealMode = m_rootMode;

			ChangeNode(m_rootNode);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainContainerControlForCD));
			this.SuspendLayout();
			// 
			// MainContainerControlForCD
			// 
			resources.ApplyResources(this, "$this");
			this.Name = "MainContainerControlForCD";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Always the root handler; any assignment from outside is dropped.
		/// </summary>
		public override IModeHandler RealMode
		{
			get
			{
				return m_rootMode;
			}
			set
			{
				//ignore
			}
		}

		public override TreeNode CurrentNode
		{
			get
			{
				return m_rootNode;
			}
			set
			{
				//ignore
			}
		}

		public void SetConnection(PL.ConnectParams connectParams)
		{
			m_connectParams = connectParams;
		}

		public override void ResetData(PL.LogReaderSQL reader, ResetDataReason reason)
		{
			base.ResetData(reader, reason);
			// On Dispose the node is left alone and not reselected.
			if (reason == ResetDataReason.Dispose)
				return;
			if (reader == null)
				m_rootNode.Text = Settings.AppName;
			else
				m_rootNode.Text = reader.Server + '.' + reader.Database;
			ChangeNode(m_rootNode);
		}

		protected override  PL.ConnectParams getConnectParams()
		{
			// Explicit parameters win. Without them the base value is used, and when that is null
			// the first registered server is used, if any exist.
			if (m_connectParams == null)
			{
				PL.ConnectParams cp = base.getConnectParams();
				if ( cp == null && Settings.RegisteredServers.Count > 0)
					cp = Settings.RegisteredServers[0];
				return cp;
			}
			return m_connectParams;
		}
	}
}
