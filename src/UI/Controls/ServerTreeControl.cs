using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.TreeObjects;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.Wrappers;
using Irs = Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Tree of the registered servers: the root, server groups, servers and, once a server is
	/// connected, its databases. The servers and their groups are kept in the configuration file
	/// (ConfigWrapper) and mirrored in Settings.RegisteredServers. Favourites, when shown, follow
	/// the groups under the root. Each node kind has a mode; selecting a node of another mode
	/// raises ModeChanging, otherwise NodeChanged.
	/// </summary>
	public class ServerTreeControl : UserControl
	{
		private TreeView m_treeView;
		private RootNode m_rootNode;
		private List<FavoriteNode> m_favorites = new List<FavoriteNode>();
		private bool m_showFavorites = false;

		private IModeHandler m_rootMode;
		private IModeHandler m_groupMode;
		private IModeHandler m_serverMode;
		private IModeHandler m_databaseMode;
		private IModeHandler m_currentMode;
		private TreeNode m_prevNode;
		private bool m_reselecting = false;
		private LogReaderSQL m_reader;

		public event ActionExecuteEventHandler ActionExecute;
		public event ModeChangingEventHandler ModeChanging;
		public event NodeChangedEventHandler NodeChanged;

		public ServerTreeControl()
		{
			m_treeView = new TreeView();
			m_treeView.Dock = DockStyle.Fill;
			m_treeView.HideSelection = false;
			m_treeView.ImageList = Settings.Images.TreeIconsSmall;
			m_treeView.AfterSelect += new TreeViewEventHandler(m_treeView_AfterSelect);
			m_treeView.BeforeExpand += new TreeViewCancelEventHandler(m_treeView_BeforeExpand);
			m_treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(m_treeView_NodeMouseDoubleClick);
			m_treeView.AfterLabelEdit += new NodeLabelEditEventHandler(m_treeView_AfterLabelEdit);
			m_treeView.MouseDown += new MouseEventHandler(m_treeView_MouseDown);
			m_treeView.ContextMenuStrip = new ContextMenuStrip();
			m_treeView.ContextMenuStrip.Opening += new CancelEventHandler(menu_Opening);
			addMenuItem("Connect", ActionCode.ServerConnect);
			addMenuItem("Register a SQL Server", ActionCode.ServerCreate);
			addMenuItem("Create a server group", ActionCode.GroupCreate);
			addMenuItem("Import registered servers", ActionCode.GroupImport);
			addMenuItem("Rename", ActionCode.GroupRename);
			addMenuItem("Add to favorites", ActionCode.FavoriteAdd);
			addMenuItem("Rename", ActionCode.FavoriteRename);
			addMenuItem("Delete", ActionCode.FavoriteDelete);
			addMenuItem("Delete", ActionCode.ServerDelete);
			addMenuItem("Delete", ActionCode.GroupDelete);
			Controls.Add(m_treeView);

			m_rootNode = new RootNode();
			m_rootNode.Text = Settings.GetString("RootNodeName");
			m_treeView.Nodes.Add(m_rootNode);
			loadServers();
		}

		#region Properties

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode CurrentNode
		{
			get { return m_treeView.SelectedNode; }
			set { m_treeView.SelectedNode = value; }
		}

		/// <summary>
		/// Shows or hides the favourites under the root.
		/// </summary>
		[DefaultValue(false)]
		public bool ShowFavorites
		{
			get { return m_showFavorites; }
			set
			{
				m_showFavorites = value;
				foreach (FavoriteNode node in m_favorites)
				{
					if (value && node.TreeView == null)
						m_rootNode.Nodes.Add(node);
					else if (!value && node.TreeView != null)
						node.Remove();
				}
			}
		}

		#endregion

		#region Modes

		public void RegisterRootMode(IModeHandler mode)
		{
			m_rootMode = mode;
		}

		public void RegisterServerGroupMode(IModeHandler mode)
		{
			m_groupMode = mode;
		}

		public void RegisterServerMode(IModeHandler mode)
		{
			m_serverMode = mode;
		}

		public void RegisterDatabaseMode(IModeHandler mode)
		{
			m_databaseMode = mode;
		}

		private IModeHandler getMode(TreeNode node)
		{
			if (node is RootNode)
				return m_rootMode;
			if (node is ServerGroupNode)
				return m_groupMode;
			if (node is ServerNode)
				return m_serverMode;
			return m_databaseMode;
		}

		/// <summary>
		/// Selects the root node; its mode is announced even when the root was already selected.
		/// </summary>
		public void SelectRoot()
		{
			if (m_treeView.SelectedNode == m_rootNode)
				nodeSelected(m_rootNode, true);
			else
				m_treeView.SelectedNode = m_rootNode;
		}

		private void m_treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (!m_reselecting)
				nodeSelected(e.Node, false);
		}

		private void nodeSelected(TreeNode node, bool forceMode)
		{
			IModeHandler mode = getMode(node);
			if (forceMode || mode != m_currentMode)
			{
				ModeChangingEventArgs args = new ModeChangingEventArgs(m_currentMode, mode);
				if (ModeChanging != null)
					ModeChanging(this, args);
				if (args.Cancel)
				{
					// The old node comes back without another round of events.
					m_reselecting = true;
					try
					{
						m_treeView.SelectedNode = m_prevNode;
					}
					finally
					{
						m_reselecting = false;
					}
					return;
				}
				m_currentMode = mode;
			}
			else
			{
				OnNodeChanged(node);
			}
			m_prevNode = node;
		}

		protected virtual void OnNodeChanged(TreeNode node)
		{
			if (NodeChanged != null)
				NodeChanged(this, new NodeChangedEventArgs(node));
		}

		protected virtual void OnActionExecute(ActionCode action)
		{
			if (ActionExecute != null)
				ActionExecute(this, new ActionExecuteEventArgs(action));
		}

		#endregion

		#region Actions

		/// <summary>
		/// Runs the tree's actions: connect, create server, create group, import, delete a server
		/// or a group, and the favourites. Returns false for any other action.
		/// </summary>
		public bool ExecuteAction(ActionCode action)
		{
			TreeNode node = m_treeView.SelectedNode;
			switch (action)
			{
				case ActionCode.ServerConnect:
					if (!(node is ServerNode))
						return false;
					connect((ServerNode)node, true);
					return true;
				case ActionCode.ServerCreate:
					createServer(node);
					return true;
				case ActionCode.GroupCreate:
					createGroup();
					return true;
				case ActionCode.GroupImport:
					importServers();
					return true;
				case ActionCode.FavoriteAdd:
					return addFavorite(node);
				case ActionCode.FavoriteDelete:
					if (!(node is FavoriteNode))
						return false;
					m_favorites.Remove((FavoriteNode)node);
					removeNode(node);
					return true;
				case ActionCode.ServerDelete:
				case ActionCode.GroupDelete:
					if (!appliesTo(action, node))
						return false;
					removeNode(node);
					saveServers();
					return true;
				case ActionCode.FavoriteRename:
					if (!(node is FavoriteNode))
						return false;
					((FavoriteNode)node).BeginRename();
					return true;
				case ActionCode.GroupRename:
					if (!(node is ServerGroupNode))
						return false;
					((ServerGroupNode)node).BeginRename();
					return true;
			}
			return false;
		}

		/// <summary>
		/// Connection of the selected server, or of the server of the selected database with the
		/// database set. Null for other nodes.
		/// </summary>
		public ConnectParams GetConnectParams()
		{
			TreeNode node = m_treeView.SelectedNode;
			if (node is FavoriteNode)
				return new ConnectParams(((FavoriteNode)node).ConnParam);
			ServerNode server = (node == null) ? null : ((node as ServerNode) ?? (node.Parent as ServerNode));
			if (server == null || !server.HasConnParam)
				return null;
			ConnectParams cp = new ConnectParams(server.ConnParam);
			if (node is Irs.DBNode)
				cp.Database = node.Text;
			return cp;
		}

		/// <summary>
		/// Marks the database node of the open log in bold.
		/// </summary>
		public void SetLogReader(LogReaderSQL reader)
		{
			m_reader = reader;
			markOpenDatabase(m_rootNode.Nodes);
		}

		private void markOpenDatabase(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node is Irs.DBNode)
				{
					ConnectParams cp = (m_reader == null) ? null : m_reader.ConnectParams;
					bool open = cp != null && node.Parent != null
						&& string.Compare(cp.Server, node.Parent.Text, true) == 0
						&& string.Compare(cp.Database, node.Text, true) == 0;
					node.NodeFont = open ? new Font(m_treeView.Font, FontStyle.Bold) : null;
				}
				markOpenDatabase(node.Nodes);
			}
		}

		private void connect(ServerNode node, bool promt)
		{
			// Connects, or reloads a connected server; with promt the connection dialog is shown
			// this time whatever the node's own setting.
			node.RefreshChildren(promt || node.Promt);
			if (node.IsConnected)
			{
				node.Expand();
				updateRegistered(node);
				markOpenDatabase(node.Nodes);
			}
			OnNodeChanged(node);
		}

		private void createServer(TreeNode node)
		{
			using (ConnectionForm dlg = new ConnectionForm())
			{
				ConnectParams cp = new ConnectParams();
				if (dlg.ShowDialog(false, cp) != DialogResult.OK)
					return;
				ServerNode server = new ServerNode(dlg.ConnParam.Server);
				server.ConnParam = dlg.ConnParam;
				server.Promt = dlg.Promt;
				Irs.BaseNode parent = (node as ServerGroupNode) ?? (Irs.BaseNode)m_rootNode;
				if (!parent.AddChild(server, true))
					return;
				updateRegistered(server);
				saveServers();
				m_treeView.SelectedNode = server;
			}
		}

		private void createGroup()
		{
			using (ServerGroupForm dlg = new ServerGroupForm())
			{
				dlg.ExternalNode = m_rootNode;
				dlg.Fill();
				if (dlg.ShowDialog(this) == DialogResult.OK)
					saveServers();
			}
		}

		/// <summary>
		/// Runs the import wizard on a copy of the tree and takes its result as the new tree.
		/// </summary>
		private void importServers()
		{
			using (Irs.IRSWizard wizard = new Irs.IRSWizard())
			{
				wizard.InputNode = m_rootNode;
				if (wizard.ShowDialog(this) != DialogResult.OK)
					return;
				Irs.BaseNode result = wizard.InputNode;
				m_treeView.BeginUpdate();
				try
				{
					clearServers();
					copyNodes(result.Nodes, m_rootNode, result);
				}
				finally
				{
					m_treeView.EndUpdate();
				}
				m_rootNode.Expand();
				saveServers();
				m_treeView.SelectedNode = m_rootNode;
				OnNodeChanged(m_rootNode);
			}
		}

		/// <summary>
		/// Copies the wizard's tree into this one. The servers of this tree's type in it are the
		/// tree's own and all stay; a server the wizard brings in is added unless one of its name
		/// stands already (hasServer). Groups of one name are one group (findGroup).
		/// </summary>
		private void copyNodes(TreeNodeCollection source, Irs.BaseNode target, TreeNode result)
		{
			foreach (TreeNode node in source)
			{
				// A Management Studio server is shown by a name of its own (its Caption) and reached
				// at its address; other sources name the server itself.
				Irs.ConnectParams given = (node is Irs.ServerNode) ? ((Irs.ServerNode)node).ConnectionParams : null;
				string name = (given != null && given.Caption.Length > 0) ? given.Server : node.Text;
				if (node is Irs.ServerGroupNode)
				{
					copyNodes(node.Nodes, findGroup(target, node.Text), result);
				}
				else if (node is Irs.ServerNode && !(node is FavoriteNode)
					&& (node is ServerNode || !hasServer(result, name) && !hasServer(m_rootNode, name)))
				{
					ServerNode server = new ServerNode(name);
					ServerNode old = node as ServerNode;
					if (old != null && old.HasConnParam)
					{
						server.ConnParam = old.ConnParam;
						server.Promt = old.Promt;
					}
					else if (old == null && given != null)
					{
						// A server read by the wizard: its connection as the source gave it.
						ConnectParams cp = new ConnectParams();
						cp.Server = name;
						cp.Database = given.Database;
						cp.NTAuth = given.NTAuth;
						cp.Login = given.Login;
						cp.Password = given.Password;
						server.ConnParam = cp;
					}
					target.Nodes.Add(server);
					updateRegistered(server);
				}
			}
		}

		/// <summary>
		/// A server is registered once: an imported server already in the tree is not added again.
		/// </summary>
		private static bool hasServer(TreeNode parent, string name)
		{
			foreach (TreeNode node in parent.Nodes)
			{
				if (node is ServerNode && string.Compare(node.Text, name, true) == 0 || hasServer(node, name))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the node and selects its parent, whose page then shows.
		/// </summary>
		private void removeNode(TreeNode node)
		{
			TreeNode parent = node.Parent;
			node.Remove();
			m_treeView.SelectedNode = parent;
		}

		private bool addFavorite(TreeNode node)
		{
			ConnectParams cp = GetConnectParams();
			if (cp == null)
				return false;
			FavoriteNode favorite = new FavoriteNode(node is Irs.DBNode ? node.Parent.Text + "." + node.Text : node.Text);
			favorite.ConnParam = cp;
			m_favorites.Add(favorite);
			if (m_showFavorites)
				m_rootNode.Nodes.Add(favorite);
			return true;
		}

		private void addMenuItem(string text, ActionCode action)
		{
			ToolStripItem item = m_treeView.ContextMenuStrip.Items.Add(text);
			item.Tag = action;
			item.Click += delegate { OnActionExecute(action); };
		}

		/// <summary>
		/// Whether the tree's action applies to the node: the menu offers it there.
		/// </summary>
		private bool appliesTo(ActionCode action, TreeNode node)
		{
			switch (action)
			{
				case ActionCode.ServerConnect:
					return node is ServerNode;
				case ActionCode.ServerCreate:
				case ActionCode.GroupCreate:
				case ActionCode.GroupImport:
					return node is RootNode || node is ServerGroupNode;
				case ActionCode.GroupRename:
				case ActionCode.GroupDelete:
					return node is ServerGroupNode;
				case ActionCode.ServerDelete:
					return node is ServerNode;
				case ActionCode.FavoriteAdd:
					return !(node is FavoriteNode) && GetConnectParams() != null;
			}
			return node is FavoriteNode;
		}

		#endregion

		#region Tree events

		private void m_treeView_MouseDown(object sender, MouseEventArgs e)
		{
			// The menu is for the node right-clicked.
			if (e.Button == MouseButtons.Right && m_treeView.GetNodeAt(e.X, e.Y) != null)
				m_treeView.SelectedNode = m_treeView.GetNodeAt(e.X, e.Y);
		}

		private void menu_Opening(object sender, CancelEventArgs e)
		{
			bool any = false;
			foreach (ToolStripItem item in m_treeView.ContextMenuStrip.Items)
			{
				item.Available = appliesTo((ActionCode)item.Tag, m_treeView.SelectedNode);
				any |= item.Available;
			}
			e.Cancel = !any;
		}

		private void m_treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node is ServerNode && !((ServerNode)e.Node).IsConnected)
				connect((ServerNode)e.Node, false);
		}

		private void m_treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Node is ServerNode && !((ServerNode)e.Node).IsConnected)
				connect((ServerNode)e.Node, false);
			else if (e.Node is Irs.DBNode || e.Node is FavoriteNode)
				OnActionExecute(ActionCode.ReadLog);
		}

		private void m_treeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Node is ServerGroupNode)
			{
				((ServerGroupNode)e.Node).EndRename();
				if (e.Label == null || e.Label.Trim().Length == 0)
				{
					e.CancelEdit = true;
					return;
				}
				// A name that stands beside it already is refused as for a new group, by AddChild's
				// check and message; a group taken in for the check leaves again.
				ServerGroupNode renamed = new ServerGroupNode(e.Label.Trim());
				if (string.Compare(renamed.Text, e.Node.Text.Trim(), true) != 0 && !((Irs.BaseNode)e.Node.Parent).AddChild(renamed, true))
				{
					e.CancelEdit = true;
					return;
				}
				renamed.Remove();
				e.Node.Text = e.Label.Trim();
				((ServerGroupNode)e.Node).FullPath2 = e.Node.Text;
				saveServers();
				OnNodeChanged(e.Node);
			}
			else if (e.Node is FavoriteNode)
			{
				((FavoriteNode)e.Node).EndRename();
				if (e.Label != null)
				{
					e.Node.Text = e.Label;
					OnNodeChanged(e.Node);
				}
			}
		}

		#endregion

		#region Persistence

		/// <summary>
		/// Saves the servers and groups to the configuration file.
		/// </summary>
		public void SaveVision()
		{
			saveServers();
		}

		/// <summary>
		/// Reloads the servers and groups from the configuration file.
		/// </summary>
		public void LoadVision()
		{
			loadServers();
		}

		private void clearServers()
		{
			for (int i = m_rootNode.Nodes.Count - 1; i >= 0; i--)
			{
				if (!(m_rootNode.Nodes[i] is FavoriteNode))
					m_rootNode.Nodes.RemoveAt(i);
			}
			Settings.RegisteredServers.Clear();
		}

		private void loadServers()
		{
			m_treeView.BeginUpdate();
			try
			{
				clearServers();
				try
				{
					if (System.IO.File.Exists(Settings.ConfigFileName))
					{
						// Groups come first, so that empty ones are kept and the order is the file's.
						XmlDocument doc = new XmlDocument();
						doc.Load(Settings.ConfigFileName);
						XmlElement servers = (XmlElement)doc.SelectSingleNode(ServersPath);
						if (servers != null)
							loadGroups(servers, m_rootNode);
						new ConfigWrapper(null).EnumServers(new EnumDelegate(loadServer));
					}
				}
				catch (Exception ex)
				{
					// An unreadable configuration: the tree starts empty.
					Settings.WriteLog(ex, false);
				}
				m_rootNode.Expand();
			}
			finally
			{
				m_treeView.EndUpdate();
			}
		}

		private bool loadServer(object data)
		{
			ServerWrapper wrapper = (ServerWrapper)data;
			Irs.BaseNode parent = m_rootNode;
			if (wrapper.Group.Length > 0)
			{
				foreach (string name in wrapper.Group.Split('\\'))
					parent = findGroup(parent, name);
			}
			ServerNode server = new ServerNode(wrapper.Name);
			server.ConnParam = wrapper.Connect;
			parent.Nodes.Add(server);
			Settings.RegisteredServers.Add(new ConnectParams(wrapper.Connect));
			return true;
		}

		private static ServerGroupNode findGroup(Irs.BaseNode parent, string name)
		{
			foreach (TreeNode node in parent.Nodes)
			{
				if (node is ServerGroupNode && string.Compare(node.Text, name, true) == 0)
					return (ServerGroupNode)node;
			}
			ServerGroupNode group = new ServerGroupNode(name);
			parent.Nodes.Add(group);
			return group;
		}

		private void saveServers()
		{
			try
			{
				ConfigWrapper config = new ConfigWrapper(null);
				List<ServerWrapper> old = new List<ServerWrapper>();
				try
				{
					config.EnumServers(delegate(object data) { old.Add((ServerWrapper)data); return true; });
				}
				catch (Exception)
				{
					// No configuration file or no server list in it yet: RegisterServer makes them.
				}
				foreach (ServerWrapper server in old)
					config.UnregisterServer(server);
				saveGroup(config, m_rootNode, string.Empty);
				config.Save();
				saveGroups();
			}
			catch (Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
		}

		/// <summary>
		/// Where ConfigWrapper keeps the servers in the configuration file.
		/// </summary>
		private const string ServersPath = "/*/Hierarchy/Platform[@Name='Microsoft SQL Servers']/Servers";

		private static void loadGroups(XmlElement element, Irs.BaseNode parent)
		{
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child.Name == "ServerGroup" && child.Attributes["Name"] != null)
					loadGroups((XmlElement)child, findGroup(parent, child.Attributes["Name"].Value.Trim()));
			}
		}

		/// <summary>
		/// ConfigWrapper stores a group only with its servers and leaves a group behind when its
		/// last server goes; this makes the file's groups those of the tree.
		/// </summary>
		private void saveGroups()
		{
			if (!System.IO.File.Exists(Settings.ConfigFileName))
				return;
			XmlDocument doc = new XmlDocument();
			doc.Load(Settings.ConfigFileName);
			XmlElement servers = (XmlElement)doc.SelectSingleNode(ServersPath);
			if (servers == null)
				return;
			syncGroups(servers, m_rootNode);
			doc.Save(Settings.ConfigFileName);
		}

		private static void syncGroups(XmlElement element, TreeNode group)
		{
			List<string> names = new List<string>();
			foreach (TreeNode node in group.Nodes)
			{
				if (!(node is ServerGroupNode))
					continue;
				names.Add(node.Text.ToLower());
				XmlElement child = null;
				foreach (XmlNode x in element.ChildNodes)
				{
					if (x.Name == "ServerGroup" && x.Attributes["Name"] != null && string.Compare(x.Attributes["Name"].Value.Trim(), node.Text, true) == 0)
						child = (XmlElement)x;
				}
				if (child == null)
				{
					child = element.OwnerDocument.CreateElement("ServerGroup");
					child.SetAttribute("Name", node.Text);
					element.AppendChild(child);
				}
				syncGroups(child, node);
			}
			for (int i = element.ChildNodes.Count - 1; i >= 0; i--)
			{
				XmlNode x = element.ChildNodes[i];
				if (x.Name == "ServerGroup" && (x.Attributes["Name"] == null || !names.Contains(x.Attributes["Name"].Value.Trim().ToLower())))
					element.RemoveChild(x);
			}
		}

		private void saveGroup(ConfigWrapper config, TreeNode group, string path)
		{
			foreach (TreeNode node in group.Nodes)
			{
				if (node is ServerGroupNode)
					saveGroup(config, node, path.Length == 0 ? node.Text : path + "\\" + node.Text);
				else if (node is ServerNode)
				{
					ConnectParams cp = new ConnectParams(((ServerNode)node).ConnParam);
					cp.Server = node.Text;
					config.RegisterServer(new ServerWrapper(cp, path));
				}
			}
		}

		/// <summary>
		/// Puts the server's connection into Settings.RegisteredServers, replacing an entry for
		/// the same server.
		/// </summary>
		private static void updateRegistered(ServerNode node)
		{
			if (!node.HasConnParam)
				return;
			List<ConnectParams> list = Settings.RegisteredServers;
			for (int i = 0; i < list.Count; i++)
			{
				if (string.Compare(list[i].Server, node.ConnParam.Server, true) == 0)
				{
					list[i] = new ConnectParams(node.ConnParam);
					return;
				}
			}
			list.Add(new ConnectParams(node.ConnParam));
		}

		#endregion
	}
}
