/*
 * Lists mode handlers as tree nodes, with each node's Tag holding its IModeHandler. InitializeMenu
 * rebuilds the list, and CurrentMode reads the selected node's handler or selects a node by
 * handler. Before a selection changes, ModeChanging is raised with the old and new handlers, and a
 * subscriber's Cancel blocks the selection. Entering the tree raises ModeChanging with the current
 * mode as both old and new. Collapsing is always refused.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI;

namespace Quest.LogReader.SqlServer.UI
{
	public class ModeMenuControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TreeView m_treeView;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components =null;

		public ModeMenuControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Handlers' ModeImageIndex values index into this image list.
			m_treeView.ImageList = Settings.Images.Modes;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeMenuControl));
			this.m_treeView = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// m_treeView
			// 
			resources.ApplyResources(this.m_treeView, "m_treeView");
			this.m_treeView.HideSelection = false;
			this.m_treeView.ItemHeight = 20;
			this.m_treeView.Name = "m_treeView";
			this.m_treeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																				   ((System.Windows.Forms.TreeNode)(resources.GetObject("m_treeView.Nodes")))});
			this.m_treeView.ShowPlusMinus = false;
			this.m_treeView.Enter += new System.EventHandler(this.m_treeView_Enter);
			this.m_treeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_treeView_BeforeCollapse);
			this.m_treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_treeView_BeforeSelect);
			// 
			// ModeMenuControl
			// 
			this.Controls.Add(this.m_treeView);
			resources.ApplyResources(this, "$this");
			this.Name = "ModeMenuControl";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Backing delegates for the ModeChanging and ActionExecute events.
		/// </summary>
		private ModeChangingEventHandler m_modeChanging;

		private ActionExecuteEventHandler e_actionExecute;

		public IModeHandler CurrentMode
		{
			get
			{
				// Null when nothing is selected or when the selected node's tag is not a handler.
				if (m_treeView.SelectedNode == null)
					return null;
				return m_treeView.SelectedNode.Tag as IModeHandler;
			}
			set
			{
				// A handler that is not in the tree leaves the selection unchanged.
				TreeNode node = findNode(m_treeView.Nodes, value);
				if (node != null)
					m_treeView.SelectedNode = node;
			}
		}

		public void InitializeMenu(IModeHandler[] items)
		{
			m_treeView.BeginUpdate();
			try
			{
				// Rebuilds from scratch; EndUpdate runs in finally so a failing handler cannot
				// leave the tree frozen.
				m_treeView.Nodes.Clear();
				foreach(IModeHandler mh in items)
				{
					TreeNode node = new TreeNode();
					node.Text = mh.ModeCaption;
					node.ImageIndex = mh.ModeImageIndex;
					// The selected image matches the normal one, so selection does not change the
					// icon.
					node.SelectedImageIndex = node.ImageIndex;
					node.Tag = mh;
					m_treeView.Nodes.Add(node);
				}
			}
			finally
			{
				m_treeView.EndUpdate();
			}
			m_treeView.ExpandAll();
			
		}

		public void SelectRoot()
		{
			// Does nothing on an empty tree.
			if (m_treeView.Nodes.Count > 0)
				m_treeView.SelectedNode = m_treeView.Nodes[0];
		}

		public void LoadVision()
		{
		}

		public void SaveVision()
		{
		}

		public bool ExecuteAction(ActionCode action)
		{
			
			return false;
		}

		public event ModeChangingEventHandler ModeChanging
		{
			add
			{
				m_modeChanging += value;
			}
			remove
			{
				m_modeChanging -= value;
			}
		}
		public event ActionExecuteEventHandler ActionExecute
		{
			add
			{
				e_actionExecute += value;
			}
			remove
			{
				e_actionExecute -= value;
			}
		}
		protected virtual void OnModeChanging(ModeChangingEventArgs e)
		{
			if (m_modeChanging != null)
				m_modeChanging(this, e);
		}

		protected virtual void OnActionExecute(ActionExecuteEventArgs e)
		{
			if (e_actionExecute != null)
				e_actionExecute(this, e);
		}

		private TreeNode findNode(TreeNodeCollection nodes, IModeHandler mode)
		{
			TreeNode result;
			foreach (TreeNode node in nodes)
			{
				// Matches by reference on Tag, searching depth-first, and returns the first hit.
				if (node.Tag == mode)
					return node;
				result = findNode(node.Nodes, mode);
				if (result != null)
					return result;
			}
			return null;
		}

		private void m_treeView_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			IModeHandler oldHandler = null;	
			IModeHandler newHandler = null;	
			if (m_treeView.SelectedNode != null)
				oldHandler = m_treeView.SelectedNode.Tag as IModeHandler;
			if (e.Node != null)
				newHandler = e.Node.Tag as IModeHandler;
			ModeChangingEventArgs args = new ModeChangingEventArgs(oldHandler, newHandler);
			OnModeChanging(args);
			// Copying Cancel back lets any ModeChanging subscriber veto the selection.
			e.Cancel = args.Cancel;
		}

		private void m_pnlMenu_Enter(object sender, System.EventArgs e)
		{
			m_treeView.Focus();
		}

		private void m_treeView_Enter(object sender, System.EventArgs e)
		{
			// Old and new are the same handler, so subscribers see a change of focus, not a change
			// of mode.
			OnModeChanging(new Quest.LogReader.SqlServer.UI.ModeChangingEventArgs(CurrentMode, CurrentMode));
		}

		private void m_treeView_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Cancelling every collapse keeps all nodes expanded.
			e.Cancel = true;
		}
	}
}
