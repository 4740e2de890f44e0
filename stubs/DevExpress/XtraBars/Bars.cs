// Stand-in for the DevExpress library (namespace DevExpress.XtraBars), written from the program's use of it.
// Bars are ToolStrips and popup menus are ContextMenuStrips; every link of an item gets its own
// ToolStripItem, so one item can sit on a bar and in several menus at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarItemVisibility { Always, Never }

	/// <summary>Standard and CaptionInMenu both show only the glyph on a bar (the caption when there is no glyph) and both in a menu.</summary>
	public enum BarItemPaintStyle { Standard, CaptionInMenu }

	public enum BarButtonStyle { Default, DropDown }

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class ItemClickEventArgs : EventArgs
	{
		private readonly BarItem m_item;

		public ItemClickEventArgs(BarItem item)
		{
			m_item = item;
		}

		public BarItem Item
		{
			get { return m_item; }
		}
	}

	/// <summary>A group of items in the designer; the designer code reads them from resources.</summary>
	[Serializable]
	public class BarManagerCategory
	{
		public string Name { get; set; }
		public Guid Guid { get; set; }
	}

	/// <summary>
	/// Owns the items of a form or control, raises ItemClick for every click on any of them and
	/// resolves ImageIndex through Images.
	/// </summary>
	public class BarManager : Component, ISupportInitialize
	{
		private readonly BarItems m_items;
		private readonly List<BarManagerCategory> m_categories = new List<BarManagerCategory>();
		private readonly List<BarDockControl> m_dockControls = new List<BarDockControl>();
		private readonly List<RepositoryItem> m_repositoryItems = new List<RepositoryItem>();
		private ImageList m_images;

		public BarManager(IContainer container)
		{
			m_items = new BarItems(this);
			container.Add(this);
		}

		public event ItemClickEventHandler ItemClick;

		public List<BarManagerCategory> Categories
		{
			get { return m_categories; }
		}

		public List<BarDockControl> DockControls
		{
			get { return m_dockControls; }
		}

		public List<RepositoryItem> RepositoryItems
		{
			get { return m_repositoryItems; }
		}

		/// <summary>The form or control the manager's bars dock in.</summary>
		public Control Form { get; set; }

		public ImageList Images
		{
			get { return m_images; }
			set
			{
				m_images = value;
				foreach (BarItem item in m_items)
					item.RefreshViews();
			}
		}

		public BarItems Items
		{
			get { return m_items; }
		}

		public int MaxItemId { get; set; }

		public void BeginUpdate()
		{
			if (Form != null)
				Form.SuspendLayout();
		}

		public void EndUpdate()
		{
			if (Form != null)
				Form.ResumeLayout();
		}

		/// <summary>The menu shows on the next context-menu request of the control (right button up); null removes it.</summary>
		public void SetPopupContextMenu(Control control, PopupMenu menu)
		{
			control.ContextMenuStrip = menu == null ? null : menu.Menu;
		}

		internal void OnItemClick(ItemClickEventArgs e)
		{
			if (ItemClick != null)
				ItemClick(this, e);
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>The items of a manager. Removing an item also removes all its links from bars and menus.</summary>
	public class BarItems : Collection<BarItem>
	{
		private readonly BarManager m_manager;

		internal BarItems(BarManager manager)
		{
			m_manager = manager;
		}

		public void AddRange(BarItem[] items)
		{
			foreach (BarItem item in items)
				Add(item);
		}

		protected override void InsertItem(int index, BarItem item)
		{
			base.InsertItem(index, item);
			item.Manager = m_manager;
		}

		protected override void RemoveItem(int index)
		{
			detach(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (BarItem item in this)
				detach(item);
			base.ClearItems();
		}

		private static void detach(BarItem item)
		{
			foreach (BarItemLink link in item.Links.ToArray())
				link.Owner.Remove(link);
			item.Manager = null;
		}
	}

	/// <summary>Place holder the designer docks at the edges of a form; bars here dock straight in the manager's form.</summary>
	public class BarDockControl : Control
	{
	}

	public class BarItem : Component
	{
		private readonly List<BarItemLink> m_links = new List<BarItemLink>();
		private string m_caption = string.Empty;
		private string m_hint = string.Empty;
		private Image m_glyph;
		private int m_imageIndex = -1;
		private bool m_enabled = true;
		private BarItemVisibility m_visibility = BarItemVisibility.Always;
		private BarManager m_manager;

		public event ItemClickEventHandler ItemClick;

		public string Name { get; set; }
		public int Id { get; set; }
		public object Tag { get; set; }
		public string Description { get; set; }
		public Guid CategoryGuid { get; set; }
		public BarManagerCategory Category { get; set; }
		public BarItemPaintStyle PaintStyle { get; set; }

		public string Caption
		{
			get { return m_caption; }
			set { m_caption = value; RefreshViews(); }
		}

		public string Hint
		{
			get { return m_hint; }
			set { m_hint = value; RefreshViews(); }
		}

		public Image Glyph
		{
			get { return m_glyph; }
			set { m_glyph = value; RefreshViews(); }
		}

		/// <summary>Index into the manager's Images, used when there is no Glyph.</summary>
		public int ImageIndex
		{
			get { return m_imageIndex; }
			set { m_imageIndex = value; RefreshViews(); }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; RefreshViews(); }
		}

		public BarItemVisibility Visibility
		{
			get { return m_visibility; }
			set { m_visibility = value; RefreshViews(); }
		}

		internal BarManager Manager
		{
			get { return m_manager; }
			set { m_manager = value; RefreshViews(); }
		}

		internal List<BarItemLink> Links
		{
			get { return m_links; }
		}

		internal void RefreshViews()
		{
			foreach (BarItemLink link in m_links)
			{
				if (link.View != null)
					UpdateView(link);
			}
		}

		/// <summary>Makes the ToolStripItem that shows this item for one link.</summary>
		internal virtual ToolStripItem CreateView(BarItemLink link)
		{
			ToolStripItem view = link.Owner.InMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			view.Click += delegate { PerformClick(); };
			return view;
		}

		internal virtual void UpdateView(BarItemLink link)
		{
			ToolStripItem view = link.View;
			Image image = m_glyph;
			BarManager manager = m_manager ?? link.Owner.Manager;
			if (image == null && m_imageIndex >= 0 && manager != null && manager.Images != null && m_imageIndex < manager.Images.Images.Count)
				image = manager.Images.Images[m_imageIndex];
			view.Text = m_caption;
			view.Image = image;
			view.ToolTipText = string.IsNullOrEmpty(m_hint) ? m_caption : m_hint;
			view.DisplayStyle = link.Owner.InMenu || image == null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
			view.Enabled = m_enabled;
			view.Available = m_visibility != BarItemVisibility.Never;
		}

		/// <summary>Raises ItemClick on the item, then on its manager.</summary>
		public virtual void PerformClick()
		{
			ItemClickEventArgs e = new ItemClickEventArgs(this);
			if (ItemClick != null)
				ItemClick(this, e);
			BarManager manager = m_manager;
			if (manager == null && m_links.Count > 0)
				manager = m_links[0].Owner.Manager;
			if (manager != null)
				manager.OnItemClick(e);
		}
	}

	public class BarButtonItem : BarItem
	{
		public BarButtonStyle ButtonStyle { get; set; }

		/// <summary>With ButtonStyle DropDown, the menu opened by the arrow of the button on a bar.</summary>
		public PopupMenu DropDownControl { get; set; }

		internal override ToolStripItem CreateView(BarItemLink link)
		{
			if (link.Owner.InMenu || ButtonStyle != BarButtonStyle.DropDown || DropDownControl == null)
				return base.CreateView(link);
			ToolStripSplitButton view = new ToolStripSplitButton();
			view.DropDown = DropDownControl.Menu;
			view.ButtonClick += delegate { PerformClick(); };
			return view;
		}
	}

	/// <summary>A button that toggles Checked on each click, before ItemClick is raised.</summary>
	public class BarCheckItem : BarItem
	{
		private bool m_checked;

		public bool Checked
		{
			get { return m_checked; }
			set { m_checked = value; RefreshViews(); }
		}

		internal override void UpdateView(BarItemLink link)
		{
			base.UpdateView(link);
			ToolStripButton button = link.View as ToolStripButton;
			if (button != null)
				button.Checked = m_checked;
			ToolStripMenuItem menuItem = link.View as ToolStripMenuItem;
			if (menuItem != null)
				menuItem.Checked = m_checked;
		}

		public override void PerformClick()
		{
			Checked = !m_checked;
			base.PerformClick();
		}
	}

	/// <summary>An editor on a bar; the text of its box is the EditValue.</summary>
	public class BarEditItem : BarItem
	{
		private object m_editValue;
		private int m_width = 100;
		private bool m_updating;

		public event EventHandler EditValueChanged;

		public RepositoryItem Edit { get; set; }

		public object EditValue
		{
			get { return m_editValue; }
			set
			{
				m_editValue = value;
				RefreshViews();
				if (EditValueChanged != null)
					EditValueChanged(this, EventArgs.Empty);
			}
		}

		public int Width
		{
			get { return m_width; }
			set { m_width = value; RefreshViews(); }
		}

		internal override ToolStripItem CreateView(BarItemLink link)
		{
			ToolStripTextBox view = new ToolStripTextBox();
			view.TextChanged += delegate
			{
				if (!m_updating)
					EditValue = view.Text;
			};
			return view;
		}

		internal override void UpdateView(BarItemLink link)
		{
			ToolStripTextBox view = (ToolStripTextBox)link.View;
			m_updating = true;
			try
			{
				string text = m_editValue == null ? string.Empty : m_editValue.ToString();
				if (view.Text != text)
					view.Text = text;
			}
			finally
			{
				m_updating = false;
			}
			view.Width = m_width;
			// Mono lays a tool strip text box out at its minimum width, which is otherwise none.
			view.TextBox.MinimumSize = new Size(m_width, 0);
			view.ToolTipText = string.IsNullOrEmpty(Hint) ? Caption : Hint;
			view.Enabled = Enabled;
			view.Available = Visibility != BarItemVisibility.Never;
		}
	}

	/// <summary>One appearance of an item on a bar or in a menu.</summary>
	public class BarItemLink
	{
		private readonly BarItemLinkCollection m_owner;
		private readonly BarItem m_item;
		private bool m_beginGroup;

		internal BarItemLink(BarItemLinkCollection owner, BarItem item, bool beginGroup)
		{
			m_owner = owner;
			m_item = item;
			m_beginGroup = beginGroup;
		}

		public BarItem Item
		{
			get { return m_item; }
		}

		/// <summary>A separator goes before the link unless it is the first.</summary>
		public bool BeginGroup
		{
			get { return m_beginGroup; }
			set { m_beginGroup = value; m_owner.Rebuild(); }
		}

		internal BarItemLinkCollection Owner
		{
			get { return m_owner; }
		}

		internal ToolStripItem View { get; set; }
	}

	/// <summary>The links of a bar or menu, shown as the items of its ToolStrip.</summary>
	public class BarItemLinkCollection : IEnumerable<BarItemLink>
	{
		private readonly List<BarItemLink> m_links = new List<BarItemLink>();
		private readonly ToolStrip m_strip;
		private readonly Func<BarManager> m_manager;
		private int m_lockCount;

		internal BarItemLinkCollection(ToolStrip strip, Func<BarManager> manager)
		{
			m_strip = strip;
			m_manager = manager;
		}

		public int Count
		{
			get { return m_links.Count; }
		}

		public BarItemLink this[int index]
		{
			get { return m_links[index]; }
		}

		public BarItemLink Add(BarItem item)
		{
			return Add(item, false);
		}

		public BarItemLink Add(BarItem item, bool beginGroup)
		{
			BarItemLink link = new BarItemLink(this, item, beginGroup);
			m_links.Add(link);
			item.Links.Add(link);
			Rebuild();
			return link;
		}

		public IEnumerator<BarItemLink> GetEnumerator()
		{
			return m_links.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal BarManager Manager
		{
			get { return m_manager(); }
		}

		internal bool InMenu
		{
			get { return m_strip is ToolStripDropDown; }
		}

		internal void Remove(BarItemLink link)
		{
			m_links.Remove(link);
			link.Item.Links.Remove(link);
			Rebuild();
		}

		internal void Clear()
		{
			foreach (BarItemLink link in m_links)
				link.Item.Links.Remove(link);
			m_links.Clear();
			Rebuild();
		}

		internal void Lock()
		{
			m_lockCount++;
		}

		internal void Unlock()
		{
			if (--m_lockCount == 0)
				Rebuild();
		}

		internal void Rebuild()
		{
			if (m_lockCount > 0)
				return;
			m_strip.SuspendLayout();
			m_strip.Items.Clear();
			foreach (BarItemLink link in m_links)
			{
				if (link.BeginGroup && m_strip.Items.Count > 0)
					m_strip.Items.Add(new ToolStripSeparator());
				link.View = link.Item.CreateView(link);
				m_strip.Items.Add(link.View);
				link.Item.UpdateView(link);
			}
			m_strip.ResumeLayout();
		}
	}

	/// <summary>A toolbar: a ToolStrip docked at the top of the manager's form.</summary>
	public class Bar : ToolStrip
	{
		private readonly BarItemLinkCollection m_itemLinks;

		public Bar(BarManager manager, string name)
		{
			Manager = manager;
			Name = name;
			Text = name;
			m_itemLinks = new BarItemLinkCollection(this, () => Manager);
			Dock = DockStyle.Top;
			if (manager.Form != null)
				manager.Form.Controls.Add(this);
		}

		public BarManager Manager { get; set; }

		public BarItemLinkCollection ItemLinks
		{
			get { return m_itemLinks; }
		}

		/// <summary>Link changes up to the matching EndUpdate are shown at once by it.</summary>
		public void BeginUpdate()
		{
			m_itemLinks.Lock();
		}

		public void EndUpdate()
		{
			m_itemLinks.Unlock();
		}

		public void ClearLinks()
		{
			m_itemLinks.Clear();
		}
	}

	public class LinkPersistInfo
	{
		public LinkPersistInfo(BarItem item) : this(item, false)
		{
		}

		public LinkPersistInfo(BarItem item, bool beginGroup)
		{
			Item = item;
			BeginGroup = beginGroup;
		}

		public BarItem Item { get; private set; }
		public bool BeginGroup { get; private set; }
	}

	/// <summary>The designer's list of a menu's links; each entry added becomes a link of the menu.</summary>
	public class LinksInfo : Collection<LinkPersistInfo>
	{
		private readonly PopupMenu m_menu;

		internal LinksInfo(PopupMenu menu)
		{
			m_menu = menu;
		}

		public void AddRange(LinkPersistInfo[] infos)
		{
			foreach (LinkPersistInfo info in infos)
				Add(info);
		}

		protected override void InsertItem(int index, LinkPersistInfo item)
		{
			base.InsertItem(index, item);
			m_menu.ItemLinks.Add(item.Item, item.BeginGroup);
		}
	}

	/// <summary>A context menu of bar items.</summary>
	public class PopupMenu : Component, ISupportInitialize
	{
		private readonly ContextMenuStrip m_menu = new ContextMenuStrip();
		private readonly BarItemLinkCollection m_itemLinks;
		private readonly LinksInfo m_linksPersistInfo;

		public PopupMenu()
		{
			m_itemLinks = new BarItemLinkCollection(m_menu, () => Manager);
			m_linksPersistInfo = new LinksInfo(this);
		}

		public PopupMenu(IContainer container) : this()
		{
			container.Add(this);
		}

		public BarManager Manager { get; set; }
		public string Name { get; set; }

		public BarItemLinkCollection ItemLinks
		{
			get { return m_itemLinks; }
		}

		public LinksInfo LinksPersistInfo
		{
			get { return m_linksPersistInfo; }
		}

		internal ContextMenuStrip Menu
		{
			get { return m_menu; }
		}

		public BarItemLink AddItem(BarItem item)
		{
			return m_itemLinks.Add(item);
		}

		/// <summary>Opens the menu at a point in screen coordinates.</summary>
		public void ShowPopup(Point position)
		{
			m_menu.Show(position);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_menu.Dispose();
			base.Dispose(disposing);
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}
}
