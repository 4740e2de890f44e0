using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using Quest.LogReader.SqlServer;
using Quest.LogReader.SqlServer.RegistryHelper;
using Microsoft.Win32;

namespace Quest.LogReader.SqlServer
{
    #region TestForm
    /// <summary>
    /// A blank designer form with only a size and caption; it adds no behavior of its own.
    /// </summary>
    public class TestForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        public TestForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are released only on an explicit Dispose, not during finalization.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(711, 441);
            this.Name = "TestForm";
            this.Text = "TestForm";
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion
}
