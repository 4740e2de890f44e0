/*
 * Holds the wizard's shared images in a user control that is never shown. The designer method
 * loads two banner pictures, a 49x49 step image list and a 16x16 tree icon list from this
 * control's resources. The static Images property creates a single instance the first time it is
 * read and returns that same instance on later reads. Callers such as WelcomeStep then take the
 * Image and ImageList objects through the read-only properties.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    internal class ImagesContainer : System.Windows.Forms.UserControl
    {
        private static ImagesContainer s_images;
        private PictureBox m_ImportWizardLeftStart;
        private ImageList m_wizardSteps;
        private ImageList m_TreeIcons;
        private PictureBox m_ImportWizardLeftFinish;
        private System.ComponentModel.IContainer components;
         
        public ImagesContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Later reads return the instance built on the first read, so the resources are loaded
        /// once for the whole process.
        /// </summary>
        public static ImagesContainer Images
        {
            get
            {
                if (s_images == null)
                    s_images = new ImagesContainer();
                 
                return s_images;
            }
        }

        public Image ImportWizardLeftStart
        {
            get
            {
                return m_ImportWizardLeftStart.Image;
            }
        }

        public Image ImportWizardLeftFinish
        {
            get
            {
                return m_ImportWizardLeftFinish.Image;
            }
        }

        public ImageList WizardSteps
        {
            get
            {
                return m_wizardSteps;
            }
        }

        public ImageList TreeIcons
        {
            get
            {
                return m_TreeIcons;
            }
        }

        /// <summary>
        /// Disposing the components container also disposes both image lists, because they were
        /// created with it as their owner.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        // <remarks>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        // </remarks>
        private void InitializeComponent()
        {
            
            // Required designer variable.
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager ImageResources = new System.Resources.ResourceManager(typeof(ImagesContainer));

            this.m_ImportWizardLeftStart = new System.Windows.Forms.PictureBox();
            this.m_wizardSteps = new System.Windows.Forms.ImageList(this.components);
            this.m_TreeIcons = new System.Windows.Forms.ImageList(this.components);
            this.m_ImportWizardLeftFinish = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // m_ImportWizardLeftStart
            // 
            this.m_ImportWizardLeftStart.Image = ((System.Drawing.Image)(ImageResources.GetObject("m_ImportWizardLeftStart.Image")));
            this.m_ImportWizardLeftStart.Location = new System.Drawing.Point(24, 24);
            this.m_ImportWizardLeftStart.Name = "m_ImportWizardLeftStart";
            this.m_ImportWizardLeftStart.Size = new System.Drawing.Size(168, 344);
            this.m_ImportWizardLeftStart.TabIndex = 0;
            this.m_ImportWizardLeftStart.TabStop = false;
            // 
            // m_wizardSteps
            // 
            this.m_wizardSteps.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.m_wizardSteps.ImageSize = new System.Drawing.Size(49, 49);
            this.m_wizardSteps.ImageStream = ((System.Windows.Forms.ImageListStreamer)(ImageResources.GetObject("m_wizardSteps.ImageStream")));
            this.m_wizardSteps.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // m_TreeIcons
            // 
            this.m_TreeIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.m_TreeIcons.ImageSize = new System.Drawing.Size(16,16);
            this.m_TreeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(ImageResources.GetObject("m_TreeIcons.ImageStream")));
            this.m_TreeIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // m_ImportWizardLeftFinish
            // 
            this.m_ImportWizardLeftFinish.Image = ((System.Drawing.Image)(ImageResources.GetObject("m_ImportWizardLeftFinish.Image")));
            this.m_ImportWizardLeftFinish.Location = new System.Drawing.Point(216, 24);
            this.m_ImportWizardLeftFinish.Name = "m_ImportWizardLeftFinish";
            this.m_ImportWizardLeftFinish.Size = new System.Drawing.Size(168, 344);
            this.m_ImportWizardLeftFinish.TabIndex = 1;
            this.m_ImportWizardLeftFinish.TabStop = false;
            // 
            // ImagesContainer
            // 
            this.Controls.Add(this.m_ImportWizardLeftFinish);
            this.Controls.Add(this.m_ImportWizardLeftStart);
            this.Name = "ImagesContainer";
            this.Size = new System.Drawing.Size(488, 568);
            this.ResumeLayout(false);

        }
    }
}
