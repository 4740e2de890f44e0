using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
    /// <summary>
    /// Base for explain controls. Descendants place their content in m_pnlExplain, whose position
    /// and size come from the resources.
    /// </summary>
    public class BaseExplainControl : UserControl
    {
        #region Data

        /// <summary>
        /// The main explain panel we will inherit
        /// </summary>
        protected ExtensionPanel m_pnlExplain;

        #endregion

        #region Constructor and Initialization

        /// <summary>
        /// Constructor called from decendants. Sets up a generic main XPU panel
        /// </summary>
        public BaseExplainControl()
        {
            // Setup the base Panel
            this.InitializeComponent();
            // These are set again after InitializeComponent, so an edge without a border holds for
            // every descendant, whatever the resources apply.
            this.m_pnlExplain.ShowBorder = false;
            this.m_pnlExplain.ShowEdge = true;
        }

        #endregion

        #region Generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseExplainControl));
            this.m_pnlExplain = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.SuspendLayout();
            // 
            // Panel
            // 
            resources.ApplyResources(this.m_pnlExplain, "m_pnlExplain");
            this.m_pnlExplain.BackColor = Color.White;
            this.m_pnlExplain.Name = "m_pnlExplain";
            this.m_pnlExplain.ShowBorder = false;
            this.m_pnlExplain.ShowEdge = true;
            // 
            // BaseExplainControl
            // 
            this.Controls.Add(this.m_pnlExplain);
            this.Name = "BaseExplainControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
