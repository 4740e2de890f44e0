/*
 * Dialog that names a new server group and adds it either under an externally supplied root or
 * under one of that root's groups. The caller sets ExternalNode and then calls Fill, which mirrors
 * the root's group hierarchy into the tree view and tags each item with its source node. On OK the
 * new group goes to AddChild of the root or of the selected item's source, and the dialog closes
 * with OK only if that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Quest.Windows.Utils.Logger;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard;
using Quest.LogReader.SqlServer.PL.TreeObjects;
using RootNode = Quest.LogReader.SqlServer.PL.TreeObjects.RootNode;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
    public class ServerGroupForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtGroupName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TreeView m_treeView;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Root whose groups are shown, and which receives the new group when the first radio
        /// button is checked; set it before calling Fill.
        /// </summary>
        private RootNode m_externalNode = null;
        private RootNode m_interNode = new RootNode();

        public ServerGroupForm()
        {
            InitializeComponent();

            m_treeView.ImageList = Settings.Images.TreeIconsSmall;
            // Sets OK's initial state from the current text, because TextChanged only fires on
            // later edits; an empty name keeps OK disabled.
            btnOk.Enabled = (txtGroupName.Text.Length > 0);
            txtGroupName.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerGroupForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtGroupName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_treeView = new System.Windows.Forms.TreeView();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // txtGroupName
            // 
            resources.ApplyResources(this.txtGroupName, "txtGroupName");
            this.txtGroupName.Name = "txtGroupName";
            this.txtGroupName.TextChanged += new System.EventHandler(this.txtGroupName_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Name = "label2";
            // 
            // radioButton1
            // 
            this.radioButton1.Checked = true;
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Name = "label3";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            // 
            // m_treeView
            // 
            resources.ApplyResources(this.m_treeView, "m_treeView");
            this.m_treeView.HideSelection = false;
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("m_treeView.Nodes"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("m_treeView.Nodes1"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("m_treeView.Nodes2"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("m_treeView.Nodes3")))});
            // 
            // ServerGroupForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.m_treeView);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.txtGroupName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerGroupForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ServerGroupForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Public

        /// <summary> Доступ к внешнему узлу
        /// </summary>
        public RootNode ExternalNode
        {
            set
            {
                m_externalNode = value;
            }
            get
            {
                return m_externalNode;
            }
        }

        /// <summary>
        /// Заполнение дерева внешними и внутренними узлами
        /// </summary>
        public void Fill()
        {
            // очищаем
            m_treeView.Nodes.Clear();

            // ExternalNode must not be null here, since fillTree reads its Nodes.
            this.fillTree(m_externalNode, m_treeView.Nodes);

            m_treeView.ExpandAll();
            if (m_treeView.Nodes.Count > 0)
            {
                // Preselecting the first group gives a SelectedNode by default when the second
                // radio button, enabled only if groups exist, is used on OK.
                m_treeView.SelectedNode = m_treeView.Nodes[0];
            }
             
            // заполнение доступно 
            radioButton2.Enabled = (m_treeView.Nodes.Count > 0);
        }
        #endregion

        #region  Перекачка из WIZARD в WIndows FORM
        /// <summary>
        /// Recursively copies only wizard ServerGroupNode children into tree items, and skips any
        /// other child along with its whole subtree. For example, a root holding group A (which
        /// contains group B) and a non-group item S yields A with child B, and no S.
        /// </summary>
        private void fillTree(BaseNode extNode, TreeNodeCollection intNode)
        {
            foreach (BaseNode extChild in extNode.Nodes)
            {
                // группа серверов
                if (extChild is Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard.ServerGroupNode)
                {
                    Quest.LogReader.SqlServer.PL.TreeObjects.ServerGroupNode intChild = new Quest.LogReader.SqlServer.PL.TreeObjects.ServerGroupNode();

                    intChild.Text = extChild.Text;
                    // The tag keeps the source node so that btnOk_Click can add the new group to
                    // it rather than to the display copy.
                    intChild.Tag = extChild;

                    // добавляем увеличивая уровень иерархии
                    intNode.Add(intChild);
                    fillTree(extChild, intChild.Nodes);
                }
            }
        }

        #endregion

        private void ServerGroupForm_Load(object sender, System.EventArgs e)
        {

        }

        private void txtGroupName_TextChanged(object sender, System.EventArgs e)
        {
            btnOk.Enabled = (txtGroupName.Text.Length > 0);
        }

        private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both radio buttons share this handler; the tree is usable only while the second one
            // is checked.
            m_treeView.Enabled = !radioButton1.Checked;
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            Quest.LogReader.SqlServer.PL.TreeObjects.ServerGroupNode newGroup = new Quest.LogReader.SqlServer.PL.TreeObjects.ServerGroupNode();
            newGroup.Text = txtGroupName.Text;
            BaseNode node = null;

            //ссылка на внешний или внутренний узел
            if (radioButton1.Checked)
            {
                node = m_externalNode;
            }
            else
            {
                node = (BaseNode)m_treeView.SelectedNode.Tag;
            }
            
            // A false result leaves DialogResult unset, so the dialog stays open and the user can
            // change the name or the target.
            if (!node.AddChild(newGroup, true)) 
            {
                return;
            }
             
            DialogResult = DialogResult.OK;
        }
    }
}
