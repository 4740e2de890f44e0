using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.DatabaseReader.SqlServer.PL;
namespace Quest.LogReader.SqlServer.UI.Modes
{
    partial class ModeControlBase : System.Windows.Forms.UserControl, IModeHandler
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeControlBase));
            this.SuspendLayout();
            // 
            // ModeControlBase
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "ModeControlBase";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
