/*
 * Runs a wizard form that builds a tree of server and group nodes for import. The constructor adds
 * the steps in a fixed order: welcome unless hidden, define-source unless hidden, FromEmStep, then
 * finish. The steps share the tree held in m_inputNode. InputNode clones it on every read and
 * write, and a write also locks its server and group nodes against moving; OnClosed unlocks them
 * again. WelcomeStep writes m_hideWelcomeStep directly and then calls OnHideWelcomeStepChanged, so
 * listeners hear about the change after the user leaves that page.
 */
using System;
using System.Drawing;
using ActiproSoftware.SyntaxEditor;
using System.Windows.Forms;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    public class IRSWizard : WizardForm
    {
        #region private_members
            internal BaseNode m_initialNode;
            /// <summary>
            /// Starts as a root node whose label comes from settings and is replaced by a clone
            /// whenever InputNode is assigned.
            /// </summary>
            internal BaseNode m_inputNode = new RootNode(Settings.GetString("RootNodeName")); 
            // input node represent the tree in result page and current selected node in ImportKind page
            private bool m_loadSubGroups=true;

            private WelcomeStep m_welcome;
            private FinishStep m_finish;

            /// <summary>
            /// Internal so WelcomeStep can write it; HideWelcomeStep has no setter, so after
            /// construction this is the only way the flag changes.
            /// </summary>
            internal bool m_hideWelcomeStep = false;
            private bool m_hideImportFromFile=false;
            private bool m_hideDefineSourceStep=false;
            private string m_fileName=string.Empty;
            private bool m_allowMoveGroups=true;

            private ImportTypeList m_importTypeList;
        #endregion

        #region public_properties
            /// <summary>
            /// Raised only through OnHideWelcomeStepChanged, which WelcomeStep calls when its
            /// checkbox value differs from the stored flag.
            /// </summary>
            public event EventHandler HideWelcomeStepChanged;

            public bool HideWelcomeStep  
            {
                get{  return m_hideWelcomeStep;  }
            }

            internal ImportTypeList ImportTypeList
            {
                get{  return m_importTypeList; }
                set{  m_importTypeList=value;  }
            }

            internal string FileName  
            {
                get{  return m_fileName;  }
                set{  m_fileName=value ;  }
            }
            public bool HideImportFromFile
            {
                get {    return m_hideImportFromFile;      }
                set
                {
                    m_hideImportFromFile=value;
                }
            }
            /// <summary>
            /// Read-only: fixed by the constructor, where it decides whether a DefineSourceStep is
            /// added at all.
            /// </summary>
            public bool HideDefineSourceStep  
            {
                get{  return m_hideDefineSourceStep;  }
            }
            public bool AllowMoveGroups  
            {
                get{  return m_allowMoveGroups;  }
                set{  m_allowMoveGroups=value ;  }
            }

        /// <summary>
        /// Forwards to the welcome step object, which the constructor always creates, so this works
        /// even when that step was never added.
        /// </summary>
        public Image LeftBackgroundWelcome
            {
                get
                {
                    return m_welcome.LeftBackground;
                }
                set
                {
                    m_welcome.LeftBackground = value;
                }
            }

            public Image LeftBackgroundFinish
            {
                get
                {
                    return m_finish.LeftBackground;
                }
                set
                {
                    m_finish.LeftBackground = value;
                }
            }


            /// <summary>
            /// Indicating whether all hierarchical levels of selected data sources will be loeaded into the Data Analizer GUI
            /// </summary>
            public bool LoadSubGroups
            {
                get
                {
                    return m_loadSubGroups;
                }
                set
                {
                    m_loadSubGroups = value;
                }
            }
            /// <summary>
            /// Both accessors clone, so a caller never holds the wizard's own tree: editing a tree
            /// read from here changes nothing in the wizard until it is assigned back.
            /// </summary>
            public BaseNode InputNode
            {
                // DRAGDROP: reset modification flag after changing input tree
                set
                {
                    // Clones first and then clears CanMove on the copy, so the caller's tree keeps
                    // its own flags.
                    m_inputNode = (BaseNode)value.Clone();
                    MarkAs(m_inputNode.Nodes, false);
                }
                get
                {
                    return (BaseNode)m_inputNode.Clone(); 
                }
            }
        #endregion               
                
        #region internal_methods 
        /// <summary>
        /// Walks all descendants depth-first and sets CanMove only on group and server nodes; other
        /// node types are left as they are, but their children are still visited. Example: root
        /// &gt; group &gt; server sets the flag on the group and the server only.
        /// </summary>
        internal void MarkAs(TreeNodeCollection coll, bool CanMove)
        {
            foreach (TreeNode node in coll)
            {
                if (node is ServerGroupNode || node is ServerNode)
                {
                    ((BaseNode)node).CanMove = CanMove;
                }
                MarkAs(node.Nodes, CanMove);
            }
        }
        /// <summary>
        /// The null check covers the case with no subscribers, where raising the event would throw.
        /// </summary>
        internal void OnHideWelcomeStepChanged()
            {
                if (HideWelcomeStepChanged != null)
                    HideWelcomeStepChanged(this, System.EventArgs.Empty);
            }
        #endregion

        #region constructor
            /// <summary>
            /// Shows both the welcome step and the define-source step.
            /// </summary>
            public IRSWizard()
                : this(false)
            {
            }
            /// <summary>
            /// AddStep stores the index returned by Add in each step, so the order of these calls
            /// is the step order; with both flags true, only FromEmStep and the finish step are
            /// added.
            /// </summary>
            public IRSWizard(bool hideWelcomeStep, bool hideDefineSourceStep)
            {
                m_hideWelcomeStep=hideWelcomeStep;
                m_hideDefineSourceStep = hideDefineSourceStep;

                Title = Settings.GetString("IRW_Title");
                ShowNavigationPanel = false;

                // With confirmations off, the exit message is emptied and the form stops asking,
                // so closing needs no confirmation.
                if ( Settings.ShowConfirmations)
                {
                    ExitMessage = Settings.GetString("IRW_ExitMessage");
                    AlwaysAskExitMessage =true;
                }
                else
                {
                    ExitMessage =string.Empty ;
                    AlwaysAskExitMessage =false;
                }
                // Both pages are created even when the welcome page is skipped, because the
                // LeftBackground properties read from them unconditionally.
                m_welcome = new WelcomeStep();
                m_finish = new FinishStep();

                if (!m_hideWelcomeStep) AddStep(m_welcome);
                if (!m_hideDefineSourceStep) AddStep(new DefineSourceStep());
                AddStep(new FromEmStep());
                AddStep(m_finish);

                // The help button is found by its control name anywhere in the form's control
                // tree; if no control has that name, nothing changes.
                DoButtonVisible("btnHelp", false);
                this.SetButtonText(WizardButtonType.Next, Settings.GetString("btnNext"));
                this.SetButtonText(WizardButtonType.Back, Settings.GetString("btnBack"));
                this.SetButtonText(WizardButtonType.Finish, Settings.GetString("btnFinish"));
                this.SetButtonText(WizardButtonType.Cancel,Settings.GetString("btnCancel"));
            }

            /// <summary>
            /// Keeps the define-source step visible.
            /// </summary>
            public IRSWizard(bool hideWelcomeStep) : this(hideWelcomeStep, false)
            {
            }
        #endregion

        #region private_methods 
        /// <summary>
        /// Designer layout: names the base form's controls, sets the client size and loads both
        /// icons from this form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(IRSWizard));
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnHelp
            // 
            this.btnHelp.Name = "btnHelp";
            // 
            // btnBack
            // 
            this.btnBack.Name = "btnBack";
            // 
            // btnCancel
            // 
            this.btnCancel.Name = "btnCancel";
            // 
            // btnNext
            // 
            this.btnNext.Name = "btnNext";
            // 
            // btnOk
            // 
            this.btnOk.Name = "btnOk";
            // 
            // lblLine1
            // 
            this.lblLine1.Name = "lblLine1";
            // 
            // leftPanel
            // 
            this.leftPanel.Name = "leftPanel";
            // 
            // topPanel
            // 
            this.topPanel.Name = "topPanel";
            // 
            // lblLine2
            // 
            this.lblLine2.Name = "lblLine2";
            // 
            // userControlPanel
            // 
            this.userControlPanel.Name = "userControlPanel";
            // 
            // pbTopBanner
            // 
            this.pbTopBanner.Name = "pbTopBanner";
            // 
            // BannerText
            // 
            this.BannerText.Name = "BannerText";
            // 
            // BannerName
            // 
            this.BannerName.Name = "BannerName";
            // 
            // IRSWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(497, 355);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "IRSWizard";
            this.WizardIcon = ((System.Drawing.Icon)(resources.GetObject("$this.WizardIcon")));
            this.topPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Writes the position back into the step so that it knows its own index within the wizard.
        /// </summary>
        protected virtual void AddStep(IWizardControl step)
            {
                int index = Add(step);
                step.Index = index;
            }

            /// <summary>
            /// A control that is not found is ignored rather than treated as an error.
            /// </summary>
            internal void DoButtonVisible(string name, bool visible)
            {
                Control button = FindControl(this, name);
                if (button != null)

                    button.Visible = visible;
            }
            /// <summary>
            /// Searches in pre-order and depth-first, so a match among a container's earlier
            /// children or their descendants wins over later siblings; it returns null when no
            /// control in the tree has that name.
            /// </summary>
            protected System.Windows.Forms.Control FindControl(System.Windows.Forms.Control container, string name)
            {
                System.Windows.Forms.Control match;

                foreach (System.Windows.Forms.Control ctrl in container.Controls)
                {
                    if (ctrl.Name != null && ctrl.Name == name)
                    { 
                        return ctrl; 
                    }

                    match = FindControl(ctrl, name);

                    if (match != null)
                    { 
                        return match; 
                    }
                }

                return null;
            }

            /// <summary>
            /// The unlock runs before base.OnClosed, so Closed handlers that read InputNode get a
            /// tree whose group and server nodes are movable again.
            /// </summary>
            protected override void OnClosed(EventArgs e)
            {
				//	Mark tree nodes as movable again
                MarkAs(m_inputNode.Nodes, true);
                base.OnClosed(e);
            }

        #endregion
    }
}
