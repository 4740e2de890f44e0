/*
 * Builds a wizard step with two trees: a source tree filled from one of three places chosen by the
 * wizard's import type, and a target tree whose single root is the wizard's input node. The arrow
 * buttons move nodes between the trees, and they keep the To All, From All and Finish buttons in
 * step with what the trees hold. Finish is enabled only while the target tree holds a node that
 * can be moved. Leaving forward writes the target root back to the wizard. Leaving back discards
 * this step's edits by restoring a clone of the node saved on forward entry.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml;
using System.Resources;
using System.Drawing.Drawing2D;

using Quest.Windows.UI;
using Quest.Windows.UI.Wizard;
using Quest.Windows.Utils.Network;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
	internal class FromEmStep : WizardControl
	{
		private System.ComponentModel.IContainer components;
		private TreeView m_fromTree;
		private TreeView m_toTree;
		private Button btnTo;
		private Button btnFrom;
		private Panel btnPane;
		private Panel panelLeft;
		private Label labelLeft;
		private Panel panelRight;
		private Label labelRight;
		private Button btnToAll;
		private Button btnFromAll;
		private ImageList m_imageList;

		/// <summary>
		/// Every layout property is read from the resources under the control's name. This method
		/// also wires the tree selection, drag and button click handlers that drive the step.
		/// </summary>
		private void InitializeComponent()
		{

			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FromEmStep));
			this.m_fromTree = new System.Windows.Forms.TreeView();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.m_toTree = new System.Windows.Forms.TreeView();
			this.btnPane = new System.Windows.Forms.Panel();
			this.btnFromAll = new System.Windows.Forms.Button();
			this.btnToAll = new System.Windows.Forms.Button();
			this.btnFrom = new System.Windows.Forms.Button();
			this.btnTo = new System.Windows.Forms.Button();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.labelLeft = new System.Windows.Forms.Label();
			this.panelRight = new System.Windows.Forms.Panel();
			this.labelRight = new System.Windows.Forms.Label();
			this.btnPane.SuspendLayout();
			this.panelLeft.SuspendLayout();
			this.panelRight.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_fromTree
			// 
			this.m_fromTree.AccessibleDescription = resources.GetString("m_fromTree.AccessibleDescription");
			this.m_fromTree.AccessibleName = resources.GetString("m_fromTree.AccessibleName");
			this.m_fromTree.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_fromTree.Anchor")));
			this.m_fromTree.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_fromTree.BackgroundImage")));
			this.m_fromTree.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_fromTree.Dock")));
			this.m_fromTree.Enabled = ((bool)(resources.GetObject("m_fromTree.Enabled")));
			this.m_fromTree.Font = ((System.Drawing.Font)(resources.GetObject("m_fromTree.Font")));
			this.m_fromTree.HideSelection = false;
			this.m_fromTree.ImageIndex = ((int)(resources.GetObject("m_fromTree.ImageIndex")));
			this.m_fromTree.ImageList = this.m_imageList;
			this.m_fromTree.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_fromTree.ImeMode")));
			this.m_fromTree.Indent = ((int)(resources.GetObject("m_fromTree.Indent")));
			this.m_fromTree.ItemHeight = ((int)(resources.GetObject("m_fromTree.ItemHeight")));
			this.m_fromTree.Location = ((System.Drawing.Point)(resources.GetObject("m_fromTree.Location")));
			this.m_fromTree.Name = "m_fromTree";
			this.m_fromTree.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_fromTree.RightToLeft")));
			this.m_fromTree.SelectedImageIndex = ((int)(resources.GetObject("m_fromTree.SelectedImageIndex")));
			this.m_fromTree.ShowRootLines = false;
			this.m_fromTree.Size = ((System.Drawing.Size)(resources.GetObject("m_fromTree.Size")));
			this.m_fromTree.TabIndex = ((int)(resources.GetObject("m_fromTree.TabIndex")));
			this.m_fromTree.Text = resources.GetString("m_fromTree.Text");
			this.m_fromTree.Visible = ((bool)(resources.GetObject("m_fromTree.Visible")));
			this.m_fromTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_fromTree_BeforeSelect);
			this.m_fromTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.m_fromTree_ItemDrag);
			// 
			// m_imageList
			// 
			this.m_imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.m_imageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("m_imageList.ImageSize")));
			this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
			this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// m_toTree
			// 
			this.m_toTree.AccessibleDescription = resources.GetString("m_toTree.AccessibleDescription");
			this.m_toTree.AccessibleName = resources.GetString("m_toTree.AccessibleName");
			this.m_toTree.AllowDrop = true;
			this.m_toTree.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_toTree.Anchor")));
			this.m_toTree.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_toTree.BackgroundImage")));
			this.m_toTree.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_toTree.Dock")));
			this.m_toTree.Enabled = ((bool)(resources.GetObject("m_toTree.Enabled")));
			this.m_toTree.Font = ((System.Drawing.Font)(resources.GetObject("m_toTree.Font")));
			this.m_toTree.ForeColor = System.Drawing.SystemColors.WindowText;
			this.m_toTree.HideSelection = false;
			this.m_toTree.ImageIndex = ((int)(resources.GetObject("m_toTree.ImageIndex")));
			this.m_toTree.ImageList = this.m_imageList;
			this.m_toTree.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_toTree.ImeMode")));
			this.m_toTree.Indent = ((int)(resources.GetObject("m_toTree.Indent")));
			this.m_toTree.ItemHeight = ((int)(resources.GetObject("m_toTree.ItemHeight")));
			this.m_toTree.Location = ((System.Drawing.Point)(resources.GetObject("m_toTree.Location")));
			this.m_toTree.Name = "m_toTree";
			this.m_toTree.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_toTree.RightToLeft")));
			this.m_toTree.SelectedImageIndex = ((int)(resources.GetObject("m_toTree.SelectedImageIndex")));
			this.m_toTree.ShowRootLines = false;
			this.m_toTree.Size = ((System.Drawing.Size)(resources.GetObject("m_toTree.Size")));
			this.m_toTree.TabIndex = ((int)(resources.GetObject("m_toTree.TabIndex")));
			this.m_toTree.Text = resources.GetString("m_toTree.Text");
			this.m_toTree.Visible = ((bool)(resources.GetObject("m_toTree.Visible")));
			this.m_toTree.DragOver += new System.Windows.Forms.DragEventHandler(this.m_toTree_DragOver);
			this.m_toTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_toTree_BeforeSelect);
			this.m_toTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.m_toTree_DragEnter);
			this.m_toTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.m_toTree_DragDrop);
			// 
			// btnPane
			// 
			this.btnPane.AccessibleDescription = resources.GetString("btnPane.AccessibleDescription");
			this.btnPane.AccessibleName = resources.GetString("btnPane.AccessibleName");
			this.btnPane.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnPane.Anchor")));
			this.btnPane.AutoScroll = ((bool)(resources.GetObject("btnPane.AutoScroll")));
			this.btnPane.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("btnPane.AutoScrollMargin")));
			this.btnPane.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("btnPane.AutoScrollMinSize")));
			this.btnPane.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPane.BackgroundImage")));
			this.btnPane.Controls.Add(this.btnFromAll);
			this.btnPane.Controls.Add(this.btnToAll);
			this.btnPane.Controls.Add(this.btnFrom);
			this.btnPane.Controls.Add(this.btnTo);
			this.btnPane.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnPane.Dock")));
			this.btnPane.Enabled = ((bool)(resources.GetObject("btnPane.Enabled")));
			this.btnPane.Font = ((System.Drawing.Font)(resources.GetObject("btnPane.Font")));
			this.btnPane.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnPane.ImeMode")));
			this.btnPane.Location = ((System.Drawing.Point)(resources.GetObject("btnPane.Location")));
			this.btnPane.Name = "btnPane";
			this.btnPane.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnPane.RightToLeft")));
			this.btnPane.Size = ((System.Drawing.Size)(resources.GetObject("btnPane.Size")));
			this.btnPane.TabIndex = ((int)(resources.GetObject("btnPane.TabIndex")));
			this.btnPane.Text = resources.GetString("btnPane.Text");
			this.btnPane.Visible = ((bool)(resources.GetObject("btnPane.Visible")));
			// 
			// btnFromAll
			// 
			this.btnFromAll.AccessibleDescription = resources.GetString("btnFromAll.AccessibleDescription");
			this.btnFromAll.AccessibleName = resources.GetString("btnFromAll.AccessibleName");
			this.btnFromAll.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnFromAll.Anchor")));
			this.btnFromAll.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnFromAll.BackgroundImage")));
			this.btnFromAll.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnFromAll.Dock")));
			this.btnFromAll.Enabled = ((bool)(resources.GetObject("btnFromAll.Enabled")));
			this.btnFromAll.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnFromAll.FlatStyle")));
			this.btnFromAll.Font = ((System.Drawing.Font)(resources.GetObject("btnFromAll.Font")));
			this.btnFromAll.Image = ((System.Drawing.Image)(resources.GetObject("btnFromAll.Image")));
			this.btnFromAll.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnFromAll.ImageAlign")));
			this.btnFromAll.ImageIndex = ((int)(resources.GetObject("btnFromAll.ImageIndex")));
			this.btnFromAll.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnFromAll.ImeMode")));
			this.btnFromAll.Location = ((System.Drawing.Point)(resources.GetObject("btnFromAll.Location")));
			this.btnFromAll.Name = "btnFromAll";
			this.btnFromAll.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnFromAll.RightToLeft")));
			this.btnFromAll.Size = ((System.Drawing.Size)(resources.GetObject("btnFromAll.Size")));
			this.btnFromAll.TabIndex = ((int)(resources.GetObject("btnFromAll.TabIndex")));
			this.btnFromAll.Text = resources.GetString("btnFromAll.Text");
			this.btnFromAll.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnFromAll.TextAlign")));
			this.btnFromAll.Visible = ((bool)(resources.GetObject("btnFromAll.Visible")));
			this.btnFromAll.Click += new System.EventHandler(this.btnFromAll_Click);
			// 
			// btnToAll
			// 
			this.btnToAll.AccessibleDescription = resources.GetString("btnToAll.AccessibleDescription");
			this.btnToAll.AccessibleName = resources.GetString("btnToAll.AccessibleName");
			this.btnToAll.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnToAll.Anchor")));
			this.btnToAll.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnToAll.BackgroundImage")));
			this.btnToAll.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnToAll.Dock")));
			this.btnToAll.Enabled = ((bool)(resources.GetObject("btnToAll.Enabled")));
			this.btnToAll.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnToAll.FlatStyle")));
			this.btnToAll.Font = ((System.Drawing.Font)(resources.GetObject("btnToAll.Font")));
			this.btnToAll.Image = ((System.Drawing.Image)(resources.GetObject("btnToAll.Image")));
			this.btnToAll.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnToAll.ImageAlign")));
			this.btnToAll.ImageIndex = ((int)(resources.GetObject("btnToAll.ImageIndex")));
			this.btnToAll.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnToAll.ImeMode")));
			this.btnToAll.Location = ((System.Drawing.Point)(resources.GetObject("btnToAll.Location")));
			this.btnToAll.Name = "btnToAll";
			this.btnToAll.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnToAll.RightToLeft")));
			this.btnToAll.Size = ((System.Drawing.Size)(resources.GetObject("btnToAll.Size")));
			this.btnToAll.TabIndex = ((int)(resources.GetObject("btnToAll.TabIndex")));
			this.btnToAll.Text = resources.GetString("btnToAll.Text");
			this.btnToAll.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnToAll.TextAlign")));
			this.btnToAll.Visible = ((bool)(resources.GetObject("btnToAll.Visible")));
			this.btnToAll.Click += new System.EventHandler(this.btnToAll_Click);
			// 
			// btnFrom
			// 
			this.btnFrom.AccessibleDescription = resources.GetString("btnFrom.AccessibleDescription");
			this.btnFrom.AccessibleName = resources.GetString("btnFrom.AccessibleName");
			this.btnFrom.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnFrom.Anchor")));
			this.btnFrom.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnFrom.BackgroundImage")));
			this.btnFrom.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnFrom.Dock")));
			this.btnFrom.Enabled = ((bool)(resources.GetObject("btnFrom.Enabled")));
			this.btnFrom.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnFrom.FlatStyle")));
			this.btnFrom.Font = ((System.Drawing.Font)(resources.GetObject("btnFrom.Font")));
			this.btnFrom.Image = ((System.Drawing.Image)(resources.GetObject("btnFrom.Image")));
			this.btnFrom.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnFrom.ImageAlign")));
			this.btnFrom.ImageIndex = ((int)(resources.GetObject("btnFrom.ImageIndex")));
			this.btnFrom.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnFrom.ImeMode")));
			this.btnFrom.Location = ((System.Drawing.Point)(resources.GetObject("btnFrom.Location")));
			this.btnFrom.Name = "btnFrom";
			this.btnFrom.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnFrom.RightToLeft")));
			this.btnFrom.Size = ((System.Drawing.Size)(resources.GetObject("btnFrom.Size")));
			this.btnFrom.TabIndex = ((int)(resources.GetObject("btnFrom.TabIndex")));
			this.btnFrom.Text = resources.GetString("btnFrom.Text");
			this.btnFrom.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnFrom.TextAlign")));
			this.btnFrom.Visible = ((bool)(resources.GetObject("btnFrom.Visible")));
			this.btnFrom.Click += new System.EventHandler(this.btnFrom_Click);
			// 
			// btnTo
			// 
			this.btnTo.AccessibleDescription = resources.GetString("btnTo.AccessibleDescription");
			this.btnTo.AccessibleName = resources.GetString("btnTo.AccessibleName");
			this.btnTo.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("btnTo.Anchor")));
			this.btnTo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTo.BackgroundImage")));
			this.btnTo.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("btnTo.Dock")));
			this.btnTo.Enabled = ((bool)(resources.GetObject("btnTo.Enabled")));
			this.btnTo.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("btnTo.FlatStyle")));
			this.btnTo.Font = ((System.Drawing.Font)(resources.GetObject("btnTo.Font")));
			this.btnTo.Image = ((System.Drawing.Image)(resources.GetObject("btnTo.Image")));
			this.btnTo.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnTo.ImageAlign")));
			this.btnTo.ImageIndex = ((int)(resources.GetObject("btnTo.ImageIndex")));
			this.btnTo.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("btnTo.ImeMode")));
			this.btnTo.Location = ((System.Drawing.Point)(resources.GetObject("btnTo.Location")));
			this.btnTo.Name = "btnTo";
			this.btnTo.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("btnTo.RightToLeft")));
			this.btnTo.Size = ((System.Drawing.Size)(resources.GetObject("btnTo.Size")));
			this.btnTo.TabIndex = ((int)(resources.GetObject("btnTo.TabIndex")));
			this.btnTo.Text = resources.GetString("btnTo.Text");
			this.btnTo.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("btnTo.TextAlign")));
			this.btnTo.Visible = ((bool)(resources.GetObject("btnTo.Visible")));
			this.btnTo.Click += new System.EventHandler(this.btnTo_Click);
			// 
			// panelLeft
			// 
			this.panelLeft.AccessibleDescription = resources.GetString("panelLeft.AccessibleDescription");
			this.panelLeft.AccessibleName = resources.GetString("panelLeft.AccessibleName");
			this.panelLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelLeft.Anchor")));
			this.panelLeft.AutoScroll = ((bool)(resources.GetObject("panelLeft.AutoScroll")));
			this.panelLeft.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelLeft.AutoScrollMargin")));
			this.panelLeft.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelLeft.AutoScrollMinSize")));
			this.panelLeft.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelLeft.BackgroundImage")));
			this.panelLeft.Controls.Add(this.m_fromTree);
			this.panelLeft.Controls.Add(this.labelLeft);
			this.panelLeft.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelLeft.Dock")));
			this.panelLeft.Enabled = ((bool)(resources.GetObject("panelLeft.Enabled")));
			this.panelLeft.Font = ((System.Drawing.Font)(resources.GetObject("panelLeft.Font")));
			this.panelLeft.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelLeft.ImeMode")));
			this.panelLeft.Location = ((System.Drawing.Point)(resources.GetObject("panelLeft.Location")));
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelLeft.RightToLeft")));
			this.panelLeft.Size = ((System.Drawing.Size)(resources.GetObject("panelLeft.Size")));
			this.panelLeft.TabIndex = ((int)(resources.GetObject("panelLeft.TabIndex")));
			this.panelLeft.Text = resources.GetString("panelLeft.Text");
			this.panelLeft.Visible = ((bool)(resources.GetObject("panelLeft.Visible")));
			// 
			// labelLeft
			// 
			this.labelLeft.AccessibleDescription = resources.GetString("labelLeft.AccessibleDescription");
			this.labelLeft.AccessibleName = resources.GetString("labelLeft.AccessibleName");
			this.labelLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelLeft.Anchor")));
			this.labelLeft.AutoSize = ((bool)(resources.GetObject("labelLeft.AutoSize")));
			this.labelLeft.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelLeft.Dock")));
			this.labelLeft.Enabled = ((bool)(resources.GetObject("labelLeft.Enabled")));
			this.labelLeft.Font = ((System.Drawing.Font)(resources.GetObject("labelLeft.Font")));
			this.labelLeft.Image = ((System.Drawing.Image)(resources.GetObject("labelLeft.Image")));
			this.labelLeft.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelLeft.ImageAlign")));
			this.labelLeft.ImageIndex = ((int)(resources.GetObject("labelLeft.ImageIndex")));
			this.labelLeft.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelLeft.ImeMode")));
			this.labelLeft.Location = ((System.Drawing.Point)(resources.GetObject("labelLeft.Location")));
			this.labelLeft.Name = "labelLeft";
			this.labelLeft.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelLeft.RightToLeft")));
			this.labelLeft.Size = ((System.Drawing.Size)(resources.GetObject("labelLeft.Size")));
			this.labelLeft.TabIndex = ((int)(resources.GetObject("labelLeft.TabIndex")));
			this.labelLeft.Text = resources.GetString("labelLeft.Text");
			this.labelLeft.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelLeft.TextAlign")));
			this.labelLeft.Visible = ((bool)(resources.GetObject("labelLeft.Visible")));
			// 
			// panelRight
			// 
			this.panelRight.AccessibleDescription = resources.GetString("panelRight.AccessibleDescription");
			this.panelRight.AccessibleName = resources.GetString("panelRight.AccessibleName");
			this.panelRight.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelRight.Anchor")));
			this.panelRight.AutoScroll = ((bool)(resources.GetObject("panelRight.AutoScroll")));
			this.panelRight.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelRight.AutoScrollMargin")));
			this.panelRight.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelRight.AutoScrollMinSize")));
			this.panelRight.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelRight.BackgroundImage")));
			this.panelRight.Controls.Add(this.m_toTree);
			this.panelRight.Controls.Add(this.labelRight);
			this.panelRight.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelRight.Dock")));
			this.panelRight.Enabled = ((bool)(resources.GetObject("panelRight.Enabled")));
			this.panelRight.Font = ((System.Drawing.Font)(resources.GetObject("panelRight.Font")));
			this.panelRight.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelRight.ImeMode")));
			this.panelRight.Location = ((System.Drawing.Point)(resources.GetObject("panelRight.Location")));
			this.panelRight.Name = "panelRight";
			this.panelRight.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelRight.RightToLeft")));
			this.panelRight.Size = ((System.Drawing.Size)(resources.GetObject("panelRight.Size")));
			this.panelRight.TabIndex = ((int)(resources.GetObject("panelRight.TabIndex")));
			this.panelRight.Text = resources.GetString("panelRight.Text");
			this.panelRight.Visible = ((bool)(resources.GetObject("panelRight.Visible")));
			// 
			// labelRight
			// 
			this.labelRight.AccessibleDescription = resources.GetString("labelRight.AccessibleDescription");
			this.labelRight.AccessibleName = resources.GetString("labelRight.AccessibleName");
			this.labelRight.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelRight.Anchor")));
			this.labelRight.AutoSize = ((bool)(resources.GetObject("labelRight.AutoSize")));
			this.labelRight.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelRight.Dock")));
			this.labelRight.Enabled = ((bool)(resources.GetObject("labelRight.Enabled")));
			this.labelRight.Font = ((System.Drawing.Font)(resources.GetObject("labelRight.Font")));
			this.labelRight.Image = ((System.Drawing.Image)(resources.GetObject("labelRight.Image")));
			this.labelRight.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelRight.ImageAlign")));
			this.labelRight.ImageIndex = ((int)(resources.GetObject("labelRight.ImageIndex")));
			this.labelRight.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelRight.ImeMode")));
			this.labelRight.Location = ((System.Drawing.Point)(resources.GetObject("labelRight.Location")));
			this.labelRight.Name = "labelRight";
			this.labelRight.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelRight.RightToLeft")));
			this.labelRight.Size = ((System.Drawing.Size)(resources.GetObject("labelRight.Size")));
			this.labelRight.TabIndex = ((int)(resources.GetObject("labelRight.TabIndex")));
			this.labelRight.Text = resources.GetString("labelRight.Text");
			this.labelRight.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelRight.TextAlign")));
			this.labelRight.Visible = ((bool)(resources.GetObject("labelRight.Visible")));
			// 
			// FromEmStep
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.btnPane);
			this.Controls.Add(this.panelRight);
			this.Controls.Add(this.panelLeft);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "FromEmStep";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.btnPane.ResumeLayout(false);
			this.panelLeft.ResumeLayout(false);
			this.panelRight.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public FromEmStep()
		{
			InitializeComponent();
			StepName = "FromEmStep";
			BannerCaption = Settings.GetString("IRW_FromEmCaption");
			BannerText = Settings.GetString("IRW_FromEmText");
			this.TopBanner = Settings.Images.WizardSteps.Images[3];
		
			// The designer image list is replaced by the shared tree icons, so image index 0 on
			// the roots built in BindTree refers to this list.
			this.m_fromTree.ImageList = ImagesContainer.Images.TreeIcons; 			
			this.m_toTree.ImageList = ImagesContainer.Images.TreeIcons;						
		}
		public override void OnFirstSelect()
		{
			base.OnFirstSelect ();
		}
		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected (e);
			// The trees are rebuilt only when the step is entered forward. Returning from a later
			// step keeps whatever the user arranged.
			if(e.Direction == WizardDirection.Forward)
			{				
				BindTree();
				AccessButtons();
				// Finish and From All are forced off after AccessButtons, so a freshly bound step
				// never starts with Finish enabled.
				WizardForm.SetButtonEnabled(WizardButtonType.Finish, false);
				btnFromAll.Enabled = false;
				(WizardForm as IRSWizard).m_initialNode = (WizardForm as IRSWizard).InputNode;
			}
		}

		public void BindTree()
		{
			IRSWizard mainForm = (IRSWizard)this.WizardForm;

			// The two panels share the width left beside the button pane equally; for example, a
			// width of 500 with a 60 pixel pane gives each panel 220.
			int pWidth = (this.Width - this.btnPane.Width)/2;
			this.panelLeft.Width = pWidth;
			this.panelRight.Width = pWidth;

			this.m_fromTree.Nodes.Clear();
			#region  From SSMS
			if((WizardForm as IRSWizard).ImportTypeList == ImportTypeList.FromRegistry)
			{
				string fileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + 
				    @"\Microsoft\Microsoft SQL Server\90\Tools\Shell\RegSrvr.xml";

				// The Management Studio root is added only when its file exists. If the file fails
				// to load, the root stays in the tree after the error message is shown.
				if(System.IO.File.Exists (fileName))
				{
					RootNode rootMSSQL = new RootNode();
					rootMSSQL.ImageIndex = 0;
					rootMSSQL.SelectedImageIndex = 0;
					rootMSSQL.Text = Settings.GetString("IRW_MS");
					this.m_fromTree.Nodes.Add (rootMSSQL);
					try
					{
						ImportFromManagementStudio.Deserialize (fileName, rootMSSQL);
					}
					catch(Exception er)
					{
						System.Windows.Forms.MessageBox.Show(this, er.Message, this.WizardForm.Title, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}

				}
				RootNode rootEnt = new RootNode();
				rootEnt.ImageIndex = 0;
				rootEnt.SelectedImageIndex = 0;
				rootEnt.Text = Settings.GetString("IRW_EM");
				this.m_fromTree.Nodes.Add (rootEnt);		
			
				// Loading SQL Server Enterprise Manager
				string[] groups = ServerInfo.GetRegisteredGroups();
				foreach(string grName in groups)
				{
					ServerGroupNode srg = new ServerGroupNode(grName);
					// Subgroups are loaded only when the wizard asks for them; otherwise each
					// top-level group holds just what LoadFromRegister gives it.
					srg.LoadFromRegister();
				
					if(mainForm.LoadSubGroups)
					{
						LoadGroups(grName, srg);
					}
					rootEnt.Nodes.Add (srg);
				}
				rootEnt.Expand();
				// Nodes[0] is the Management Studio root when that file existed, and the
				// Enterprise Manager root otherwise. Its first child is the node selected.
				if(this.m_fromTree.Nodes[0].Nodes.Count > 0)
				{
					this.m_fromTree.SelectedNode = this.m_fromTree.Nodes[0].Nodes[0];				
				}
			}
			#endregion

			#region  From File
			else if((WizardForm as IRSWizard).ImportTypeList == ImportTypeList.FromFile)
			{
				RootNode rootEnt = new RootNode();
				rootEnt.ImageIndex = 0;
				rootEnt.SelectedImageIndex = 0;
				rootEnt.Text = Settings.GetString("IRW_EM");
				this.m_fromTree.Nodes.Add (rootEnt);		
				// Loading from selected file
				try
				{
					// The whole tree is passed in, not rootEnt, so the loader decides where the
					// nodes go.
					ImportFromFile.Deserialize(((WizardForm as IRSWizard)).FileName, this.m_fromTree); 
				}
				catch (System.Xml.XmlException)
				{
					// An XML parse failure gets a generic unknown-format message, while any other
					// failure shows the exception's own text.
					System.Windows.Forms.MessageBox.Show(this, 
						Settings.GetString("UnknownFileFormat"), 
						this.WizardForm.Title, 
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				catch(Exception er)
				{
					System.Windows.Forms.MessageBox.Show(this, er.Message, this.WizardForm.Title,
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			#endregion
			#region  from QC
			else if((WizardForm as IRSWizard).ImportTypeList == ImportTypeList.QuestCentral)
			{
				RootNode rootQC = new RootNode();
				rootQC.ImageIndex = 0;
				rootQC.SelectedImageIndex = 0;
				rootQC.Text = Settings.GetString("IRW_QC");
				this.m_fromTree.Nodes.Add (rootQC);		

				try
				{
					ImportFromQuestCentral.Deserialize(this.m_fromTree);
				}
				catch(Exception er)
				{
					System.Windows.Forms.MessageBox.Show(this, er.Message, this.WizardForm.Title,
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			#endregion
			#region to EM
			{
				// This block runs for every import type and makes the wizard's input node the only
				// root of the target tree.
				IRSWizard rWizard = (IRSWizard)this.WizardForm;
				this.m_toTree.Nodes.Clear();
				this.m_toTree.Nodes.Add(rWizard.m_inputNode);
				this.m_toTree.Nodes[0].Expand();
				if(this.m_fromTree.Nodes.Count > 0)
				{
					this.m_fromTree.SelectedNode = this.m_fromTree.Nodes[0];				
					this.btnToAll.Enabled = this.m_fromTree.Nodes[0].Nodes.Count > 0;
				}
				this.m_toTree.SelectedNode = this.m_toTree.Nodes[0];
				// btnTo is disabled last because the source selection made above has just fired
				// BeforeSelect.
				this.btnTo.Enabled = false;
			}
			#endregion
		}
		public override void OnDeselecting(WizardControlEventArgs e)
		{
			base.OnDeselecting (e);
			if(e.Direction == WizardDirection.Forward)
			{
				IRSWizard iWizard = (IRSWizard)this.WizardForm;
				// The target root, including every node moved into it, becomes the wizard's input
				// node for the next steps.
				iWizard.m_inputNode = (BaseNode)this.m_toTree.Nodes[0];				
			}
			if(e.Direction == WizardDirection.Back)
			{
				BaseNode n = (WizardForm as IRSWizard).m_initialNode;
				(WizardForm as IRSWizard).m_inputNode = (BaseNode)(WizardForm as IRSWizard).m_initialNode.Clone();
			}
		}
		/// <summary>
		/// Walks registered subgroups recursively. Each child's path is the parent path plus a
		/// backslash and its name, such as "A" and "B" giving "A\B". That path is passed down as
		/// the next group name, so the depth follows the registry.
		/// </summary>
		private void LoadGroups(string GroupName, TreeNode Parent)
		{
			string[] subgr = Quest.Windows.Utils.Network.ServerInfo.GetRegisteredGroups(GroupName);
			foreach(string s in subgr)
			{
				ServerGroupNode g = new ServerGroupNode();
				g.Text = s;
				g.FullPath2 = GroupName + @"\" + s;
				g.LoadFromRegister();
				LoadGroups(g.FullPath2, g);
				Parent.Nodes.Add (g);
			}
		}

		private void m_fromTree_ItemDrag(object sender, ItemDragEventArgs e)
		{
		
		}

		private void m_toTree_DragDrop(object sender, DragEventArgs e)
		{

		}

		private void m_toTree_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private void m_toTree_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The drag coordinates arrive in screen space and must be converted before the node
			// hit test. A drop is refused on empty space and on server nodes.
			Point pt = new Point(e.X, e.Y);
			pt = this.m_toTree.PointToClient(pt);
			TreeNode tn = this.m_toTree.GetNodeAt(pt.X, pt.Y);
			if(tn == null) 
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			if(tn is ServerNode)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			e.Effect = DragDropEffects.Move;			
		}

		private void m_toTree_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete)
			{
				if(this.m_toTree.SelectedNode == null) return;
				// The selected target node is removed only after the user confirms.
				if(MessageBoxAdv.QueryConfirm(this, Settings.GetString("IRW_RemoveNodeMessage")))
				{
					this.m_toTree.SelectedNode.Remove();
				}
			}
		}

		private void btnTo_Click(object sender, System.EventArgs e)
		{
			BaseNode toNode;
			// The destination is chosen in this order: the tree root when nothing is selected, the
			// parent when a server is selected, and otherwise the selected node itself.
			if(this.m_toTree.SelectedNode == null)
			{
				toNode = (BaseNode)this.m_toTree.Nodes[0];
			}
			else
			{
				toNode = (BaseNode)this.m_toTree.SelectedNode;
				if(toNode is ServerNode)
				{
					toNode = (BaseNode)toNode.Parent;
				}
			}

			BaseNode fromNode = (BaseNode)this.m_fromTree.SelectedNode;
			// The flag is set before AddChild so that the moved node is marked as newly added to
			// the target.
			fromNode.InernalNewNode = true;
			toNode.AddChild(fromNode);

			AccessButtons();
		}

		private void btnFrom_Click(object sender, System.EventArgs e)
		{
			if(this.m_toTree.SelectedNode == null) return;
			BaseNode btnNode = (BaseNode)this.m_toTree.SelectedNode; 
			BaseNode prnNode = (BaseNode)btnNode.Parent;
			// The target root has no parent and cannot be sent back.
			if(prnNode == null)
			{
				System.Windows.Forms.MessageBox.Show(this, 
					Settings.GetString("IRW_NodeCannotMoved"), 
					this.WizardForm.Title, 
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			prnNode.Nodes.Remove (btnNode);
			if(btnNode.OldParent == null) 
			{
				this.m_fromTree.Nodes[0].Nodes.Add (btnNode);
				AccessButtons();
				return;
			}
			
			// The node returns to its old parent only if that parent still lies in the source
			// tree. Otherwise it lands under the first source root.
			if(btnNode.OldParent.TreeView == this.m_fromTree)
			{
				btnNode.OldParent.Nodes.Add (btnNode);
			}
			else
			{
				this.m_fromTree.Nodes[0].Nodes.Add (btnNode);
			}
			AccessButtons();
		}

		/// <summary>
		/// To All depends on whether the first source root has children. From All and Finish depend
		/// on whether any node below the target root can move.
		/// </summary>
		private void AccessButtons()
		{
			if(this.m_fromTree.Nodes.Count > 0)
				this.btnToAll.Enabled = this.m_fromTree.Nodes[0].Nodes.Count > 0;
			this.btnFromAll.Enabled = ButtonEnabled(this.m_toTree.Nodes[0].Nodes);			
			this.WizardForm.SetButtonEnabled(WizardButtonType.Finish, this.btnFromAll.Enabled);				
		}
		/// <summary>
		/// Searches depth first and stops at the first node whose CanMove is set. An empty
		/// collection gives false.
		/// </summary>
		private bool ButtonEnabled(TreeNodeCollection trc)
		{
			foreach (BaseNode n in trc)
			{
				if(n.CanMove)
				{
					return true;
				}
				if(ButtonEnabled (n.Nodes)) 
				{
					return true;	
				}
			}
			return false;
		}

		private void m_fromTree_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Root nodes can never be sent. To All considers the children of at most the first two
			// source roots.
			this.btnTo.Enabled = !(e.Node is RootNode);
			if(e.Node.TreeView.Nodes.Count == 1)
			{
				this.btnToAll.Enabled = e.Node.TreeView.Nodes[0].Nodes.Count > 0;
			}
			else if(e.Node.TreeView.Nodes.Count > 1)
			{
				this.btnToAll.Enabled = 
					e.Node.TreeView.Nodes[0].Nodes.Count > 0 
					|| e.Node.TreeView.Nodes[1].Nodes.Count > 0 ;
				
			}
			if(!(WizardForm as IRSWizard).AllowMoveGroups)
			{
				if(e.Node is ServerGroupNode)
				{
					this.btnTo.Enabled = false;
				}
			}
		}

		private void m_toTree_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			this.btnFrom.Enabled = (e.Node as BaseNode).CanMove;
			// This search starts at the target tree's top level, so the root itself is tested as
			// well as its descendants, unlike AccessButtons.
			this.btnFromAll.Enabled = 	activeButAllBack(this.m_toTree.Nodes);
		}
		private bool activeButAllBack(TreeNodeCollection tnc)
		{
			foreach (BaseNode cnode in tnc)
			{
				if(cnode.CanMove) 
				{
					return true;
				}
				if(activeButAllBack(cnode.Nodes)) 
				{
					return true;
				}
			}
			return false;
		}

		private void btnToAll_Click(object sender, System.EventArgs e)
		{
			// When groups may not be moved, only server nodes are sent, gathered from any depth
			// and placed flat under the target root. Otherwise each root's direct children are
			// sent as they stand.
			if(!(WizardForm as IRSWizard).AllowMoveGroups)
			{
				foreach (TreeNode ftn in this.m_fromTree.Nodes)
				{
					ModeOnlyServers (ftn.Nodes);
				}
			}
			else
			{
				foreach (TreeNode ftn in this.m_fromTree.Nodes)
				{
					MoveNodes(ftn.Nodes);
				}
			}
		}

		private void ModeOnlyServers(TreeNodeCollection tnc)
		{
			for(int i=0; i < tnc.Count; i++)
			{
				BaseNode fNode = (BaseNode)tnc[i];
				fNode.InernalNewNode = true;
				if(fNode is ServerNode)
				{
					// A true result is treated as the node having left tnc. Stepping i back keeps
					// the node that shifts into slot i from being skipped.
					if(((BaseNode)this.m_toTree.Nodes[0]).AddChild (fNode, false))
					{
						i--;
					}				
				}
				else if(fNode is ServerGroupNode)
				{
					ModeOnlyServers (fNode.Nodes);
				}
			}
			this.m_toTree.Nodes[0].Expand();
			AccessButtons();
		}

		private bool MoveNodes(TreeNodeCollection tnc)
		{
			bool AllMove = false;
			for(int i=0; i < tnc.Count; i++)
			{
				BaseNode cNode = (BaseNode)tnc[i];
				if(((BaseNode)this.m_toTree.Nodes[0]).AddChild (cNode, false))
				{
					i--;
				}				
			}
			this.m_toTree.Nodes[0].Expand();
			AccessButtons();
			return AllMove;
		}

		/// <summary>
		/// Two nodes match when their runtime type names are equal and their trimmed texts agree,
		/// ignoring case; for example, " Prod " matches "prod". The search goes through every level
		/// below coll.
		/// </summary>
		internal bool CheckExist(TreeNodeCollection coll, TreeNode node)
		{
			foreach(TreeNode tn in coll)
			{
				string fname = tn.GetType().Name;
				string sname = node.GetType().Name;
				if(tn.GetType().Name == node.GetType().Name 
					&& tn.Text.Trim().ToLower() == node.Text.Trim().ToLower())
				{
					return true;
				}
				if(CheckExist (tn.Nodes, node))
				{
					return true;
				}
			}
			return false;
		}

		private void MoveBackAll(TreeNodeCollection tnc)
		{
			for(int i=0; i < tnc.Count; i++)
			{
				BaseNode tNode = (BaseNode)tnc[i];
				// A node that cannot move stays where it is, but its children are still searched
				// for movable nodes.
				if(!tNode.CanMove) {
					MoveBackAll(tNode.Nodes);
					continue;
				}
				tnc.Remove (tNode);
				if(tNode.OldParent != null)
				{
					tNode.OldParent.Nodes.Add (tNode);
				}
				else
				{			
					this.m_fromTree.Nodes[0].Nodes.Add (tNode);
				}
				// Remove shifts the later nodes down one slot, so i is stepped back to revisit the
				// same index.
				i--;
			}
		}

		private void btnFromAll_Click(object sender, System.EventArgs e)
		{
			MoveBackAll(this.m_toTree.Nodes[0].Nodes);
			// The first source root is expanded so that the nodes returned under it are visible.
			this.m_fromTree.Nodes[0].Expand();
			AccessButtons();
		}
	}
}
