/*
 * These are tree nodes for a hierarchy of server groups, servers and databases. BaseNode holds the
 * shared rules. AddChild moves a node under a new parent, can refuse a duplicate name, and records
 * the node's previous parent. Clone carries the new-node and movable flags along. The wizard
 * classes are extended in the PL.TreeObjects namespace with rename support and a live-connection
 * ServerNode. That ServerNode connects in LoadChildren, first showing a connection dialog if it
 * has no parameters or is told to prompt. It then reads the server description, version and
 * database list, and turns each database into a DBNode child. RefreshChildren either reloads over
 * the existing parameters or runs the full connect path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Quest.Windows.Utils.Network;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
	/// <summary>
	/// Базовый класс для дерева описания закладок подключения серверов.
	/// </summary>
	[Serializable]
	public class BaseNode : TreeNode
	{
		/// <summary>
		/// Флаг используемый нодой для определения:
		/// дабавлен ли этот обьег, а не загружен из регистра.
		/// </summary>
		protected bool m_newNode = false;

		/// <summary>
		/// Указатель на родителя до формирования дерева добавления новых записей.
		/// </summary>
        private BaseNode m_oldParent = null;

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
        public BaseNode()
            : base()
        {
            
        }

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		/// <param name="Text">Имя ноды.</param>
        public BaseNode(string Text)
            : base(Text)
        {
        }

        /// <summary>
        /// Внутренее свойство задающее признак - добавления.
        /// </summary>
        internal virtual bool InernalNewNode
        {
            set
            {
                this.m_newNode = value;
            }
            get
            {
                return this.m_newNode;
            }
        }

        /// <summary>
        /// Признак - добавления.
        /// </summary>
        public virtual bool NewNode
        {
            // This is a read-only view of the same flag that InernalNewNode writes, so code
            // outside the assembly can only read it.
            get
            {
                return this.m_newNode;
            }
        }

        /// <summary>
        /// Указатель на родителя до формирования дерева добавления новых записей.
        /// </summary>
        internal BaseNode OldParent
        {
            // AddChild sets this when it detaches a node from its previous parent. Clone does not
            // copy it, so a copy starts with null.
            set
            {
				this.m_oldParent = value;
            }
            get
            {
				return this.m_oldParent;
            }
        }

		/// <summary>
		/// Флаг определяющий, можно ли переносить ноду в другое дерево.
		/// </summary>
        protected bool m_canMove = true;
		/// <summary>
		/// Флаг определяющий, можно ли переносить ноду в другое дерево.
		/// </summary>
		internal virtual bool CanMove
		{
			// The base property only stores the flag. The ServerNode and ServerGroupNode overrides
			// also change the icon and text colour.
			set
			{
				this.m_canMove = value;
			}
			get
			{
				return this.m_canMove;
			}
		}

		/// <summary>
		/// Создание копии ноды.
		/// </summary>
		/// <returns>Копия ноды.</returns>
        public override object Clone()
        {
            // base.Clone yields an object of this node's runtime type, so the cast also succeeds
            // for subclasses. Only CanMove and the new-node flag are copied here.
            BaseNode node = (BaseNode)base.Clone();
            node.CanMove = this.CanMove;
            node.InernalNewNode = this.InernalNewNode;
            return node;
        }

		/// <summary>
		/// Установка флага добавления для всех дочерних нод.
		/// </summary>
        internal void SetChildrenNewAttribute()
        {
            // Copies this node's new-node flag to every descendant at any depth.
            setChildrenNewAttribute(this.Nodes);
        }

		/// <summary>
		/// Установка флага добавления для всех дочерних нод.
		/// </summary>
		/// <param name="Nodes">Коллекция ветвей нижнего уровня</param>
        private void setChildrenNewAttribute(TreeNodeCollection Nodes)
        {
            // The foreach casts each child to BaseNode, so a plain TreeNode child throws
            // InvalidCastException.
            foreach (BaseNode node in Nodes)
            {
                // Every level receives the flag of the node the walk started from, not the flag of
                // its immediate parent.
                node.InernalNewNode = this.m_newNode;
                setChildrenNewAttribute(node.Nodes);
            }
        }

		/// <summary>
		/// Пловерка содержит ли группа введённую ноду.
		/// </summary>
		/// <param name="coll">Дерево нод.</param>
		/// <param name="node">Нода, которую необходимо сделать проверку.</param>
		/// <returns>Признак - true - нода содержится в дереве подключений.</returns>
        internal virtual bool ContainsInConnection(TreeNodeCollection coll, TreeNode node)
        {
            // Searches coll and all its descendants depth-first. A match needs the same simple
            // type name and the same text after trimming and lowercasing. Because only the type
            // name is compared, not the namespace, the wizard ServerNode and
            // PL.TreeObjects.ServerNode count as the same type.
            foreach (TreeNode treeNode in coll)
            {
                string treeNodeType = treeNode.GetType().Name;
                string nodeType = node.GetType().Name;

                // For example, " SRV1" and "srv1 " on two nodes of the same type match, and the
                // search returns true at once.
                if (treeNode.GetType().Name == node.GetType().Name && treeNode.Text.Trim().ToLower() == node.Text.Trim().ToLower())
                    return true;

                if (ContainsInConnection(treeNode.Nodes, node))
                    return true;
            }
            return false;
        }

        /// <summary>
		/// Метод добавления ноды.
		/// </summary>
		/// <param name="node">Добавляемая нода.</param>
		/// <param name="checkExist">Флаг проверки существует ли нода с таким именем.</param>
		/// <returns>Флаг добавлена ли нода.</returns>
        public virtual bool AddChild(BaseNode node, bool checkExist)
		{
            if (this == node)
                return false;
			// The duplicate search starts from the topmost ancestor and covers the whole tree, not
			// just this node's children. A node already in that tree matches itself, so with
			// checkExist set, moving it within the same tree is refused.
			if (ContainsInConnection(MainParentNode.Nodes, node))
			{
				// With checkExist false, a same-named node is still added, and no message is
				// shown.
				if (checkExist)
				{
					// TreeView is null when this node is not attached to a tree. The message then
					// has no owner window and no error icon.
					if (TreeView != null)
					{
						MessageBox.Show(TreeView.Parent, "A " + node.ToStringType() + " with the same name already exists.", "Import Registered Servers Wizard",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						MessageBox.Show("A " + node.ToStringType() + " with the same name already exists.", "Import Registered Servers Wizard",
							MessageBoxButtons.OK);
					}
					return false;
				}
			}
            // The node's current parent is assumed to be a BaseNode. The node is removed from that
            // parent before being added here, because a tree node can belong to only one
            // collection. The old parent is kept in OldParent.
            BaseNode parent = (BaseNode)node.Parent;
            if (parent != null)
            {
                parent.Nodes.Remove(node);
                node.OldParent = parent;
            }
            this.Nodes.Add(node);
            // Expanding makes the newly added child visible.
            this.Expand();
			return true;
		}

		/// <summary>
		/// Метод добавления ноды.
		/// </summary>
		/// <param name="node">Добавляемая нода.</param>
		/// <returns>Флаг добавлена ли нода.</returns>
        public virtual bool AddChild(BaseNode node)
        {
            // This overload never checks for a duplicate name.
            return AddChild(node, false);
        }

		/// <summary>
		/// Возвращает строковое представление типа ноды.
		/// </summary>
        public virtual string ToStringType()
        {
            return "Base Node";
        }

		/// <summary>
		/// Загрузка всех дочерних объектов.
		/// </summary>
        public virtual void LoadChildren()
        {
        }

		/// <summary>
		/// Обновление всех дочерних объектов.
		/// </summary>
        public virtual void RefreshChildren()
        {
            // Children are always cleared first. On a plain BaseNode, LoadChildren does nothing,
            // so the node is left empty.
            this.Nodes.Clear();
            this.LoadChildren();
        }

        /// <summary>
        /// Указатель на главную ноду.
        /// </summary>
        protected BaseNode MainParentNode
        {
            get
            {
                // Follows Parent links up to the topmost node, casting each one to BaseNode. A
                // node without a parent returns itself.
                BaseNode node = (BaseNode)Parent;
                if (node == null)
                    node = this;
                while (node.Parent != null)
                    node = (BaseNode)node.Parent;
                return node;
            }
        }
    }
	
	/// <summary>
	/// Дочерний объет для базы данных.
	/// </summary>
    [Serializable]
    public class DBNode : BaseNode
	{
		/// <summary>
		/// Создание экземпляра.
		/// </summary>
        public DBNode()
            : base()
        {
            // Database nodes use image index 7 whether or not they are selected.
            this.ImageIndex = 7;
            this.SelectedImageIndex = 7;
        }

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		/// <param name="Text">Имя ноды.</param>
        public DBNode(string Text)
            : base(Text)
        {
			this.ImageIndex = 7;
			this.SelectedImageIndex = 7;
        }

		/// <summary>
		/// Возвращает строковое представление типа ноды.
		/// </summary>
        public override string ToStringType()
        {
            return "Database";
        }
    }
}

namespace Quest.LogReader.SqlServer.PL.TreeObjects
{
	/// <summary>
	/// Дочерний объет для базы данных.
	/// </summary>
	[Serializable]
	public class DBNode : Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.DBNode
	{
		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		public DBNode()
			: base()
		{
		}

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		/// <param name="Text">Имя ноды.</param>
		public DBNode(string Text)
			: base(Text)
		{
		}
	}
}

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    /// <summary>
    /// Дочерний объет для сервера.
    /// </summary>
    [Serializable]
    public class ServerNode : BaseNode
    {
		/// <summary>
		/// Параметры подключения к серверу.
		/// </summary>
        private ConnectParams m_connectionParams = new ConnectParams();

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
        public ServerNode()
            : base()
        {
            this.ImageIndex = 3;
            this.SelectedImageIndex = 3;
        }

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		/// <param name="Text">Имя ноды.</param>
        public ServerNode(string Text)
            : base(Text)
        {
			this.ImageIndex = 3;
			this.SelectedImageIndex = 3;
        }

		/// <summary>
		/// Возвращает строковое представление типа ноды.
		/// </summary>
        public override string ToStringType()
        {
            return "Server";
        }

		/// <summary>
		/// Создание копии ноды.
		/// </summary>
		/// <returns>Копия ноды.</returns>
        public override object Clone()
        {
            // base.Clone has already copied the flags and the text. The connection parameters get
            // their own object from ConnectParams.Clone instead of sharing a reference with the
            // original.
            ServerNode serverNode = (ServerNode)base.Clone();
            serverNode.CanMove = this.CanMove;
            serverNode.InernalNewNode = this.NewNode;
            serverNode.ConnectionParams = (ConnectParams)this.m_connectionParams.Clone();
            return serverNode;
        }

        /// <summary>
        /// Параметры подключения к серверу.
        /// </summary>
        public ConnectParams ConnectionParams
        {
            set
            {
                // The setter stores the reference as given. The PL.TreeObjects ConnParam setters
                // store a clone instead.
                this.m_connectionParams = value;
            }
            get
            {
                return this.m_connectionParams;
            }
        }

        /// <summary>
        /// Флаг определяющий, можно ли переносить ноду в другое дерево.
        /// </summary>
        internal override bool CanMove
        {
            set
            {
                // A movable node shows index 3 in black, a fixed one index 9 in gray. Setting this
                // replaces any image index set earlier, including one set in a subclass
                // constructor.
                m_canMove = value;
                if (value)
                {
                    ImageIndex = 3;
                    SelectedImageIndex = 3;
                    ForeColor = Color.Black;
                }
                else
                {
                    ImageIndex = 9;
                    SelectedImageIndex = 9;
                    ForeColor = Color.Gray;
                }
            }
            get
            {
                return m_canMove;
            }
        }

    }
}

namespace Quest.LogReader.SqlServer.PL.TreeObjects
{
    /// <summary>
    /// This server node keeps its own m_connParams and HasConnParam flag, separate from the
    /// inherited ConnectionParams. Its constructors replace the base image index 3 with 7.
    /// </summary>
    public class FavoriteNode : Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.ServerNode
    {
        private bool m_hasConnParam = false;
        protected ConnectParams m_connParams = new ConnectParams();

        public FavoriteNode()
            : base()
        {
            ImageIndex = 7;
            SelectedImageIndex = 7;
        }

        public FavoriteNode(string Text)
            : base(Text)
        {
            ImageIndex = 7;
            SelectedImageIndex = 7;
        }

        internal bool HasConnParam
        {
            set
            {
                m_hasConnParam = value;
            }
            get
            {
                return m_hasConnParam;
            }
        }

        internal ConnectParams ConnParam
        {
            set
            {
                // The stored object is a copy of the value, so later changes by the caller do not
                // reach this node. A null value throws NullReferenceException. Assigning marks the
                // parameters as present.
                this.m_connParams = (ConnectParams)value.Clone();
                m_hasConnParam = true;
            }
            get
            {
                return this.m_connParams;
            }
        }

        /// <summary>
        /// LabelEdit is a setting of the whole TreeView, so turning it off ends label editing for
        /// every node. The node must be attached to a tree.
        /// </summary>
        public void EndRename()
        {
            this.TreeView.LabelEdit = false;
        }

        /// <summary>
        /// Label editing is enabled for the whole tree first, because BeginEdit only works when it
        /// is on.
        /// </summary>
        public void BeginRename()
        {
            this.TreeView.LabelEdit = true;
            this.BeginEdit();
        }

        public override object Clone()
        {
            // base.Clone has already copied the image, flags and ConnectionParams. Only the fields
            // specific to this class are copied here.
            FavoriteNode favNode = (FavoriteNode)base.Clone();
            favNode.m_connParams = (ConnectParams)this.ConnParam.Clone();
            favNode.HasConnParam = this.HasConnParam;
            return favNode;
        }
    }

    [Serializable]
    public class ModeNode : Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.BaseNode
    {
        /// <summary>
        /// Holds the mode name given at construction. The class offers no way to change it.
        /// </summary>
        private string m_modeName = string.Empty;

        public ModeNode(string modeName)
            : base()
        {
            m_modeName = modeName;
        }

        public ModeNode(string modeName, string Text)
            : base(Text)
        {
            m_modeName = modeName;
        }

        public string ModeName
        {
            get
            {
                return m_modeName;
            }
        }
    }
}

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    /// <summary>
    /// Дочерний объет для корневой ноды.
    /// </summary>
    [Serializable]
    public class RootNode : BaseNode
    {
		/// <summary>
		/// Создание экземпляра.
		/// </summary>
        public RootNode()
            : base()
        {
            this.ImageIndex = 0;
            this.SelectedImageIndex = 0;
            // A root node starts out unmovable.
            this.m_canMove = false;
        }

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		/// <param name="Text">Имя ноды.</param>
        public RootNode(string Text)
            : base(Text)
        {
            this.ImageIndex = 0;
            this.SelectedImageIndex = 0;
            this.m_canMove = false;
        }

		/// <summary>
		/// Возвращает строковое представление типа ноды.
		/// </summary>
        public override string ToStringType()
        {
            return "Root Node";
        }

        /// <summary>
        /// Пловерка содержит ли группа введённую ноду.
        /// </summary>
        /// <param name="coll">Дерево нод.</param>
        /// <param name="node">Нода, которую необходимо сделать проверку.</param>
		/// <returns>Признак - true - нода содержится в дереве подключений.</returns>
        internal override bool ContainsInConnection(TreeNodeCollection coll, TreeNode node)
        {
            // Unlike the BaseNode version, this looks only at the direct members of coll and not
            // their descendants. It uses the same type-name and trimmed, case-insensitive text
            // rule.
            foreach (BaseNode treeNode in coll)
            {
                if (treeNode.Text.Trim().ToLower() == node.Text.Trim().ToLower() && treeNode.GetType().Name == node.GetType().Name)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Метод добавления ноды.
		/// </summary>
		/// <param name="node">Добавляемая нода.</param>
		/// <param name="checkExist">Флаг определяющий - нужно ли делать проверку при добавлении-есть ли уже нода с таким именем.</param>
		/// <returns>Добавлена ли нода.</returns>
        public override bool AddChild(BaseNode node, bool checkExist)
        {
            if (this == node)
                return false;
            // Only this root's direct children are checked, so a same-named node under a different
            // parent is not a conflict.
            if (ContainsInConnection(Nodes, node))
            {
                if (checkExist)
                {
                    if (TreeView != null)
                    {
                        MessageBox.Show(TreeView.Parent, "A " + node.ToStringType() + " with the same name already exists.", "Import Registered Servers Wizard",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("A " + node.ToStringType() + " with the same name already exists.", "Import Registered Servers Wizard",
                            MessageBoxButtons.OK);
                    }
                    return false;
                }
            }
            // This follows the same move steps as BaseNode.AddChild: detach from the old parent,
            // remember it, add here, expand.
            BaseNode parent = (BaseNode)node.Parent;
            if (parent != null)
            {
                parent.Nodes.Remove(node);
                node.OldParent = parent;
            }
            this.Nodes.Add(node);
            this.Expand();
            return true;
        }

        /// <summary>
        /// Метод добавления ноды.
        /// </summary>
        /// <param name="node">Добавляемая нода.</param>
        /// <returns>Добавлена ли нода.</returns>
        public override bool AddChild(BaseNode node)
        {
            return this.AddChild(node, false);
        }
    }
}

namespace Quest.LogReader.SqlServer.PL.TreeObjects
{
    public class RootNode : Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.RootNode
    {
        public RootNode()
        {
        }
    }
}

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    /// <summary>
    /// Дочерний объет для журнала регистрации.
    /// </summary>
    [Serializable]
    public class ServerGroupNode : BaseNode
    {
		/// <summary>
		/// Признак определяющий, можно ли перемещать ноду в другое дерево.
		/// </summary>
        internal override bool CanMove
        {
            // A movable group shows index 1 in black, a fixed one index 8 in gray.
            set
            {
				this.m_canMove = value;
                // change image by value
				if (value)
				{
					this.ImageIndex = 1;
					this.SelectedImageIndex = 1;
					this.ForeColor = Color.Black;
				}
                else
				{
					this.ImageIndex = 8;
					this.SelectedImageIndex = 8;
					this.ForeColor = Color.Gray;
				}
            }
            get
            {
                return this.m_canMove;
            }
        }

		/// <summary>
		/// Полный путь до группы серверов - хранится отдельным полем, для корректной работы с регистром.
		/// </summary>
		protected string m_fullpath = string.Empty;

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
        public ServerGroupNode()
            : base()
        {
			this.ImageIndex = 1;
			this.SelectedImageIndex = 1;
		}

		/// <summary>
		/// Создание экземпляра.
		/// </summary>
		/// <param name="Text">Имя ноды.</param>
		public ServerGroupNode(string Text)
			: base(Text)
		{
			// The path starts as the display text. The default constructor leaves it empty.
			// Because the path is kept apart from Text, the label can change without changing the
			// path passed to GetRegisteredServers.
			this.m_fullpath = Text;
			this.ImageIndex = 1;
			this.SelectedImageIndex = 1;
		}

		/// <summary>
		/// Полный путь до группы серверов - хранится отдельным полем, для корректной работы с регистром.
		/// </summary>
        public string FullPath2
        {
            set
            {
				this.m_fullpath = value;
            }
            get
            {
				return this.m_fullpath;
            }
        }

		/// <summary>
		/// Докгрузка всех дочерних нод группы серверов.
		/// </summary>
        public override void LoadChildren()
        {
            if (this.Nodes.Count > 0)
                return;
        }

		/// <summary>
		/// Возвращает строковое представление типа ноды.
		/// </summary>
        public override string ToStringType()
        {
            return "Server Group";
        }

		/// <summary>
		/// Обновление всех дочерних объектов.
		/// </summary>
        public override void RefreshChildren()
        {
            this.Nodes.Clear();
            this.LoadChildren();
        }

		/// <summary>
		/// Пловерка содержит ли группа введённую ноду.
		/// </summary>
		/// <param name="coll">Дерево нод.</param>
		/// <param name="node">Нода, которую необходимо сделать проверку.</param>
		/// <returns>Признак - true - нода содержится в дереве подключений.</returns>
        internal override bool ContainsInConnection(TreeNodeCollection coll, TreeNode node)
        {
            // Only direct members of coll are compared, not their descendants.
            foreach (BaseNode treeNode in coll)
            {
                if (treeNode.Text.Trim().ToLower() == node.Text.Trim().ToLower() && treeNode.GetType().Name == node.GetType().Name)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Метод добавления ноды.
		/// </summary>
		/// <param name="node">Добавляемая нода.</param>
		/// <param name="checkExist">Флаг определяющий - нужно ли делать проверку при добавлении-есть ли уже нода с таким именем.</param>
		/// <returns>Флаг добавлена ли нода.</returns>
        public override bool AddChild(BaseNode node, bool checkExist)
        {
            if (this == node)
                return false;
            // Only this group's own children are checked, so the same server name may appear in
            // another group.
            if (ContainsInConnection(Nodes, node))
            {
                if (checkExist)
                {
					if (TreeView != null)
					{
						MessageBox.Show(TreeView.Parent, "A " + node.ToStringType() + " with the same name already exists.", "Import Registered Servers Wizard",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						MessageBox.Show("A " + node.ToStringType() + " with the same name already exists.", "Import Registered Servers Wizard",
							MessageBoxButtons.OK);
					}
                    return false;
                }
            }
            BaseNode parent = (BaseNode)node.Parent;
            if (parent != null)
            {
                parent.Nodes.Remove(node);
                node.OldParent = parent;
            }
            this.Nodes.Add(node);
            this.Expand();
            return true;
        }

        /// <summary>
        /// Загрузка значений из регистра.
        /// </summary>
        internal void LoadFromRegister()
        {
            // ServerInfo.GetRegisteredServers returns the server names registered under FullPath2.
            // Each name becomes an unconnected wizard ServerNode. Existing children are not
            // cleared, so a second call appends a second set.
            string[] regServers = ServerInfo.GetRegisteredServers(FullPath2);
            foreach (string s in regServers)
            {
                BaseNode serverNode = new ServerNode(s);
                this.Nodes.Add(serverNode);
            }
        }

		/// <summary>
		/// Создание копии ноды.
		/// </summary>
		/// <returns>Копия ноды.</returns>
        public override object Clone()
        {
            // TreeNode cloning knows nothing about the path field, so it is copied here.
            ServerGroupNode groupNode = (ServerGroupNode)base.Clone();
            groupNode.FullPath2 = this.FullPath2;
            return groupNode;
        }

    }
}

namespace Quest.LogReader.SqlServer.PL.TreeObjects
{
    /// <summary>
    /// Adds the same tree-wide rename switch as FavoriteNode to server groups.
    /// </summary>
    public class ServerGroupNode : Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.ServerGroupNode
    {
        public ServerGroupNode()
        {
        }

        public ServerGroupNode(string Text)
            : base(Text)
        {
        }

        public void EndRename()
        {
            this.TreeView.LabelEdit = false;
        }

        public void BeginRename()
        {
            this.TreeView.LabelEdit = true;
            this.BeginEdit();
        }
    }

    /// <summary>
    /// A server node that can connect. It uses m_isConnected, m_hasConnParam and m_promt to decide
    /// in LoadChildren whether to show the dialog, connect, or do nothing. It also caches the
    /// server description, version, agent state and ServerInfo.
    /// </summary>
    public class ServerNode : Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.ServerNode
    {
        protected bool m_connectionError = false;

        protected bool m_isConnected = false;

        protected bool m_promt = false;

        /// <summary>
        /// 0 means not yet determined, 1 means the agent check succeeded, 2 means it failed. Only
        /// HasServerAgent writes it.
        /// </summary>
        int m_hasServerAgent = 0;

        private bool m_hasConnParam = false;

        private ServerInfo m_info = null;

        /// <summary>
        /// Every connection this class opens uses these parameters, not the inherited
        /// ConnectionParams.
        /// </summary>
        protected ConnectParams m_connParams = new ConnectParams();

        /// <summary>
        /// loadChildren fills the version and description. They stay empty before the first load,
        /// and after a query for them fails.
        /// </summary>
        private string m_version = string.Empty;
        private string m_descr = string.Empty;

        public ServerNode()
        {
        }

        public ServerNode(string text)
            : base(text)
        {
        }

        /// <summary>
        /// loadChildren sets this to true when a load fails. It is cleared only after a later Open
        /// succeeds.
        /// </summary>
        internal bool ConnectionError
        {
            get
            {
                return this.m_connectionError;
            }
        }

        internal bool HasConnParam
        {
            set
            {
                m_hasConnParam = value;
            }
            get
            {
                return m_hasConnParam;
            }
        }

        /// <summary>
        /// When true, LoadChildren shows the connection dialog even if parameters are already
        /// stored.
        /// </summary>
        internal bool Promt
        {
            set
            {
                m_promt = value;
            }
            get
            {
                return m_promt;
            }
        }

        internal ConnectParams ConnParam
        {
            set
            {
                // Stores a copy of the parameters, shows their server name as the node text, and
                // marks parameters as present. LoadChildren then skips the dialog unless Promt is
                // set. A null value throws.
                this.m_connParams = (ConnectParams)value.Clone();
                this.Text = m_connParams.Server;
                m_hasConnParam = true;
            }
            get
            {
                return this.m_connParams;
            }
        }

        internal bool IsConnected
        {
            get
            {
                return m_isConnected;
            }
        }

        internal bool HasServerAgent
        {
            set
            {
                // true is stored as 1, false as 2.
                m_hasServerAgent = (value ? 1 : 2);
            }
            get
            {
                // Each read runs ServerAgentIsInstalled again, which opens a new SQL connection. A
                // read is therefore a blocking database round trip. It stores the fresh result
                // before returning it.
                HasServerAgent = ServerAgentIsInstalled();

                return this.m_hasServerAgent == 1;
            }
        }

        /// <summary>
        /// This is null until GetServerInfo succeeds, and it becomes null again after that method
        /// fails.
        /// </summary>
        public ServerInfo ServerInfo
        {
            get
            {
                return m_info;
            }
        }

        public string Version
        {
            get
            {
                return this.m_version;
            }
        }

        public string Description
        {
            get
            {
                return m_descr;
            }
        }

        public override void LoadChildren()
        {
            // The inherited LoadChildren comes from BaseNode and does nothing.
            base.LoadChildren();

            // An already connected node returns at once. RefreshChildren is the way to reload its
            // database list.
            if (m_isConnected)
                return;

            // The dialog is shown when no parameters are stored yet or a prompt is requested.
            if (!m_hasConnParam || m_promt)
            {
                using (UI.Dialogs.ConnectionForm dlg = new UI.Dialogs.ConnectionForm())
                {
                    dlg.SelectedServer = Text;
                    dlg.Promt = m_promt;
                    // The dialog works on a clone, so cancelling leaves the stored parameters
                    // untouched.
                    dlg.ConnParam = (ConnectParams)ConnParam.Clone();

                    DialogResult res = dlg.ShowDialog(Promt, ConnParam);

                    if (DialogResult.OK == res)
                    {
                        // On OK, the prompt choice and the parameters the dialog returned are
                        // taken over. The parameters are stored as returned, not cloned, and Text
                        // is not updated, unlike the ConnParam setter.
                        m_promt = dlg.Promt;
                        m_connParams = dlg.ConnParam;
                    }
                    else
                    {
                        // Abort sets index 4, the same image as a failed connection in
                        // loadChildren. Any other result, such as Cancel, leaves the node
                        // unchanged. Either way nothing is connected.
                        if (res == DialogResult.Abort)
                        {
                            ImageIndex = 4;
                            SelectedImageIndex = 4;
                        }
                        return;
                    }
                }
            }

            // Climbs from the TreeView's parent control to the nearest MainContainerControl. The
            // node must be attached to a tree. If no such ancestor exists, parent ends as null and
            // no wait indicator is shown.
            Control parent = TreeView.Parent;
            while ((parent != null) && !(parent is UI.MainContainerControl))
            {
                parent = parent.Parent;
            }

            if (parent is UI.MainContainerControl && (parent as UI.MainContainerControl).ShowMode is Control)
            {
                UI.Controls.WaitControl.ShowWait((parent as UI.MainContainerControl).ShowMode as Control);
            }
            // The node is marked connected before loading. loadChildren sets the flag back to
            // false if the load fails.
            m_isConnected = true;

            // The agent check opens its own connection before the database load. loadChildren then
            // sets index 2 on success or 4 on failure, replacing the 2 or 5 chosen here.
            if (ServerAgentIsInstalled())
            {
                ImageIndex = 2;
                SelectedImageIndex = 2;
                HasServerAgent = true;
                
            }
            else
            {
                ImageIndex = 5;
                SelectedImageIndex = 5;
                HasServerAgent = false; 
            }
            // Marking parameters as present means later connects skip the dialog unless a prompt
            // is requested.
            m_hasConnParam = true;
            loadChildren();

            // The indicator is hidden under the same condition that showed it.
            if (parent is UI.MainContainerControl && (parent as UI.MainContainerControl).ShowMode is Control)
            {
                UI.Controls.WaitControl.HideWait((parent as UI.MainContainerControl).ShowMode as Control);
            }

        }

        /// <summary>
        /// Sets the prompt flag only for this refresh. The finally restores the previous value even
        /// if loading throws, and that also overwrites any prompt value the dialog returned.
        /// </summary>
        public void RefreshChildren(bool promt)
        {
            bool oldVal = m_promt;
            m_promt = promt;
            try
            {
                RefreshChildren();
            }
            finally
            {
                m_promt = oldVal;
            }
        }

        public override void RefreshChildren()
        {
            // A connected node reloads its database list with the stored parameters and no dialog.
            // Otherwise the full connect path in LoadChildren runs.
            if (IsConnected)
            {
                loadChildren();
            }
            else
            {
                LoadChildren();
            }
        }

        public void Disconnect()
        {
            // The stored parameters and HasConnParam are kept. The next LoadChildren therefore
            // reconnects without a dialog unless Promt is set.
            Nodes.Clear();
            m_isConnected = false;
            ImageIndex = 3;
            SelectedImageIndex = 3;
        }

        public void GetServerInfo()
        {
            string serverName;
            try
            {
                serverName = this.Text;

                // Drops an instance name, so "HOST\SQLEXPRESS" becomes "HOST". The check is > 0,
                // so a name that begins with the separator is left unchanged.
                if (serverName.IndexOf('\\') > 0)
                    serverName = serverName.Substring(0, serverName.IndexOf('\\'));
                // The port goes the same way: "HOST,1433" becomes "HOST".
                if (serverName.IndexOf(',') > 0)
                    serverName = serverName.Substring(0, serverName.IndexOf(','));

                // "(local)" in any letter case, or ".", stands for this machine. For example,
                // "(LOCAL)\INST" is first cut to "(LOCAL)" and then replaced by the local computer
                // name.
                if (serverName.ToLower() == "(local)" || serverName == ".")
                    serverName = System.Windows.Forms.SystemInformation.ComputerName;

                ServerInfo info = ServerInfo.GetServerInfo(serverName);

                // m_info is assigned under lock(this) in both the success and the failure branch.
                lock (this)
                {
                    m_info = info;
                }
            }
            catch
            {
                // Any exception, including one thrown by ServerInfo.GetServerInfo, leaves m_info
                // null.
                lock (this)
                {
                    m_info = null;
                }
            }
        }

        public void Start()
        {

        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public override object Clone()
        {
            // The parameters, their flag, the connection state and the prompt are copied.
            // HasServerAgent = false stores 2, though every read of HasServerAgent probes again.
            // The error flag, version, description and ServerInfo keep their defaults in the copy.
            ServerNode srvNode = (ServerNode)base.Clone();
            srvNode.m_connParams = (ConnectParams)this.ConnParam.Clone();
            srvNode.HasConnParam = this.HasConnParam;
            srvNode.HasServerAgent = false;
            srvNode.m_isConnected = this.IsConnected;
            srvNode.Promt = this.Promt;
            return srvNode;
        }

        private bool ServerAgentIsInstalled()
        {
            // Returns true only if the connection opens and the command runs without throwing. Any
            // exception is logged, and the result stays false.
            bool Result = false;
            try
            {
                using (System.Data.SqlClient.SqlConnection cnn = new System.Data.SqlClient.SqlConnection(ConnParam.GetConnectionString()))
                {

                    string commandText = "EXEC sp_helpextendedproc xp_qlr_version";
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(commandText, cnn))
                    {
                        cnn.Open();
                        cmd.ExecuteScalar();
                        Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, false);
                
            }
            return Result;
        }

        private void loadChildren()
        {
            // The list is cleared first, so each call replaces the database children rather than
            // adding to them.
            Nodes.Clear();

            // The TreeView must not be null here. The matching ResumeLayout is in the finally
            // below, so the layout is resumed on every path.
            TreeView.SuspendLayout();

            using (System.Data.SqlClient.SqlConnection SourceConn = new System.Data.SqlClient.SqlConnection(m_connParams.GetConnectionString()))
            {
                using (System.Data.SqlClient.SqlCommand cmdReader = SourceConn.CreateCommand())
                {
                    try
                    {
                        SourceConn.Open();

                        // The error flag is cleared only once Open has succeeded.
                        m_connectionError = false;

                        m_descr = string.Empty;
                        try
                        {
                            cmdReader.CommandText = "EXEC sp_server_info 2";
                            // DoEvents lets the window process pending messages between queries.
                            // Other event handlers, including ones that touch this node, can run
                            // in the middle of this method.
                            System.Windows.Forms.Application.DoEvents();

                            using (System.Data.SqlClient.SqlDataReader serverInfo = cmdReader.ExecuteReader())
                            {
                                // Each row overwrites m_descr, so the last row's attribute_value
                                // is kept. A failure here is logged and does not stop the database
                                // listing.
                                while (serverInfo.Read())
                                {
                                    m_descr = serverInfo["attribute_value"].ToString().Trim();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Settings.WriteLog(ex, false);
                        }

                        // читаем версию сервера
                        m_version = string.Empty;
                        try
                        {
                            cmdReader.CommandText = "SELECT SERVERPROPERTY('ProductVersion')";
                            // The version is stored in lower case. If ExecuteScalar returns null,
                            // the ToString call throws, the exception is caught and logged, and
                            // the version stays empty.
                            m_version = cmdReader.ExecuteScalar().ToString().ToLower();
                        }
                        catch (Exception ex)
                        {
                            Settings.WriteLog(ex, false);
                        }

                        // Every database except tempdb is listed, sorted by name.
                        cmdReader.CommandText = "SELECT db.name, db.cmptlevel FROM master..sysdatabases db WHERE db.name <> 'tempdb' ORDER BY db.name ";
                        System.Windows.Forms.Application.DoEvents();
                        using (System.Data.SqlClient.SqlDataReader dbReader = cmdReader.ExecuteReader())
                        {
                            while (dbReader.Read())
                            {
                                // Inside this namespace, DBNode refers to PL.TreeObjects.DBNode.
                                // Each database name becomes one child node.
                                DBNode dbNode = new DBNode((string)dbReader["name"]);
                                this.Nodes.Add(dbNode);
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }

                        // Index 2 marks a successful load.
                        ImageIndex = 2;
                        SelectedImageIndex = 2;
                    }
                    catch
                    {
                        // A failure in Open or in the database query sets index 4, marks the node
                        // disconnected and sets the error flag. Database nodes added before the
                        // failure stay in the list.
                        ImageIndex = 4;
                        SelectedImageIndex = 4;
                        this.m_isConnected = false;
                        m_connectionError = true;
                    }
                    finally
                    {
                        TreeView.ResumeLayout();
                    }
                }
            }
        }
    }
}
