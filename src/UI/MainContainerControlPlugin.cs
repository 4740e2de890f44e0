/*
 * Plugin counterpart of the fixed single-node container: one FavoriteNode and one plugin handler,
 * registered together with an inactive control. RealMode and CurrentNode ignore outside
 * assignments, and the node is reported only while the base ConnectParams is non-null. ResetData
 * relabels the node as server.database after the base class resets. Connection parameters come
 * from SetConnection, or else from the base class, with no registered-server fallback.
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
	public class MainContainerControlPlugin : MainContainerControl
	{
		private System.ComponentModel.Container components = null;

		private TreeNode m_rootNode;
		private IModeHandler m_rootMode;
		private PL.ConnectParams m_connectParams;

		public MainContainerControlPlugin()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			m_rootNode = new FavoriteNode();
			m_rootNode.Text = Settings.AppName;
			try
			{	
				m_rootMode = new ModePluginActiveControl();
				addMode(m_rootMode, new ModePluginInactiveControl());
			}
			catch(Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
			
			// base.RealMode reaches the base setter, which the override below ignores.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainContainerControlPlugin));
			this.SuspendLayout();
			// 
			// MainContainerControlPlugin
			// 
			resources.ApplyResources(this, "$this");
			this.Name = "MainContainerControlPlugin";
			this.ResumeLayout(false);

		}
		#endregion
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
				// With no connection parameters there is no current node, so callers receive null.
				if (ConnectParams != null)
					return m_rootNode;
				return null;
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
			// On Dispose the node keeps its text and is not reselected.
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
			if (m_connectParams == null)
			{
				// Falls back to the base class only while SetConnection has not supplied a
				// non-null value.
				return base.getConnectParams();
			}
			return m_connectParams;
		}
	}
}
