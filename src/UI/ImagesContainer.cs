/*
 * A user control used as a store of images loaded from its resources. It holds image lists for
 * menus, log commands, expand states, wizard and report steps, tree icons, statuses, actions and
 * grid navigation, plus single images kept in picture boxes. Properties hand out the stored lists
 * and images themselves, and helper methods map command types, expand states and mode images to
 * indexes or bitmaps. At construction the menu images are appended to the small tree icon list.
 */
using System.Drawing;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI
{
    public class ImagesContainer : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.ImageList m_imagesMenu;
        private System.Windows.Forms.ImageList m_imagesCommand;
        private System.Windows.Forms.PictureBox m_imageCorner;
        private System.Windows.Forms.ImageList m_imagesExpand;
        private System.Windows.Forms.PictureBox m_WizardLeft;
        private System.Windows.Forms.ImageList m_imageWizardStep;
        private System.Windows.Forms.ImageList m_TreeIconsSmall;
        private System.Windows.Forms.ImageList m_TreeIconsLarge;
        private System.Windows.Forms.PictureBox m_imageHeader;
        private System.Windows.Forms.PictureBox m_imageAppIcon;
        private System.Windows.Forms.PictureBox m_imageAppName;
        private System.Windows.Forms.ImageList m_imagesReportStep;
        private System.Windows.Forms.ImageList m_imagesStatus;
        private System.Windows.Forms.ImageList m_imagesActions;
        private System.Windows.Forms.ImageList m_imagesNavigate;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Number of small tree icons before the menu images were appended; it is the offset of the
        /// first menu image in that list.
        /// </summary>
        private int m_treeBaseCount;

        public ImagesContainer()
        {
            InitializeComponent();

            // Must be read before the loop below, or the offset would include the appended menu
            // images.
            m_treeBaseCount = m_TreeIconsSmall.Images.Count;
            foreach (Image img in m_imagesMenu.Images)
            {
                m_TreeIconsSmall.Images.Add(img);
            }
        }
        
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    // The image lists were created with this container, so disposing it disposes
                    // them; any list handed out by a property is unusable afterwards.
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components               = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImagesContainer));

            this.m_imagesMenu             = new System.Windows.Forms.ImageList(this.components);
            this.m_imagesCommand          = new System.Windows.Forms.ImageList(this.components);
            this.m_imageCorner            = new System.Windows.Forms.PictureBox();
            this.m_imagesExpand           = new System.Windows.Forms.ImageList(this.components);
            this.m_WizardLeft              = new System.Windows.Forms.PictureBox();
            this.m_imageWizardStep        = new System.Windows.Forms.ImageList(this.components);
            this.m_TreeIconsSmall         = new System.Windows.Forms.ImageList(this.components);
            this.m_TreeIconsLarge         = new System.Windows.Forms.ImageList(this.components);
            this.m_imageHeader            = new System.Windows.Forms.PictureBox();
            this.m_imageAppIcon           = new System.Windows.Forms.PictureBox();
            this.m_imageAppName           = new System.Windows.Forms.PictureBox();
            this.m_imagesReportStep       = new System.Windows.Forms.ImageList(this.components);
            this.m_imagesStatus           = new System.Windows.Forms.ImageList(this.components);
            this.m_imagesActions          = new System.Windows.Forms.ImageList(this.components);
            this.m_imagesNavigate         = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_imageCorner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_WizardLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageAppIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageAppName)).BeginInit();
            this.SuspendLayout();
            // 
            // m_imagesMenu
            // 
            this.m_imagesMenu.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesMenu.ImageStream")));
            this.m_imagesMenu.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesMenu.Images.SetKeyName(0, "");
            this.m_imagesMenu.Images.SetKeyName(1, "");
            this.m_imagesMenu.Images.SetKeyName(2, "");
            this.m_imagesMenu.Images.SetKeyName(3, "");
            this.m_imagesMenu.Images.SetKeyName(4, "");
            this.m_imagesMenu.Images.SetKeyName(5, "");
            this.m_imagesMenu.Images.SetKeyName(6, "");
            this.m_imagesMenu.Images.SetKeyName(7, "");
            this.m_imagesMenu.Images.SetKeyName(8, "");
            this.m_imagesMenu.Images.SetKeyName(9, "");
            this.m_imagesMenu.Images.SetKeyName(10, "");
            // 
            // m_imagesCommand
            // 
            this.m_imagesCommand.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesCommand.ImageStream")));
            this.m_imagesCommand.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesCommand.Images.SetKeyName(0, "");
            this.m_imagesCommand.Images.SetKeyName(1, "");
            this.m_imagesCommand.Images.SetKeyName(2, "");
            this.m_imagesCommand.Images.SetKeyName(3, "");
            this.m_imagesCommand.Images.SetKeyName(4, "");
            this.m_imagesCommand.Images.SetKeyName(5, "");
            this.m_imagesCommand.Images.SetKeyName(6, "");
            this.m_imagesCommand.Images.SetKeyName(7, "truncate_table.bmp");
            this.m_imagesCommand.Images.SetKeyName(8, "");
            this.m_imagesCommand.Images.SetKeyName(9, "");
            this.m_imagesCommand.Images.SetKeyName(10, "");
            this.m_imagesCommand.Images.SetKeyName(11, "proc_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(12, "proc_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(13, "proc_alter.bmp");
            this.m_imagesCommand.Images.SetKeyName(14, "");
            this.m_imagesCommand.Images.SetKeyName(15, "");
            this.m_imagesCommand.Images.SetKeyName(16, "func_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(17, "func_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(18, "func_alter.bmp");
            this.m_imagesCommand.Images.SetKeyName(19, "");
            this.m_imagesCommand.Images.SetKeyName(20, "");
            this.m_imagesCommand.Images.SetKeyName(21, "");
            this.m_imagesCommand.Images.SetKeyName(22, "rules_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(23, "rules_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(24, "rename.bmp");
            this.m_imagesCommand.Images.SetKeyName(25, "primarykey_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(26, "primarykey_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(27, "foreignkey_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(28, "foreignkey_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(29, "default_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(30, "default_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(31, "default_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(32, "default_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(33, "checkcostrains_create.bmp");
            this.m_imagesCommand.Images.SetKeyName(34, "checkcostrains_drop.bmp");
            this.m_imagesCommand.Images.SetKeyName(35, "create_datatype.bmp");
            this.m_imagesCommand.Images.SetKeyName(36, "drop_datatype.bmp");
            this.m_imagesCommand.Images.SetKeyName(37, "create_statistic.bmp");
            this.m_imagesCommand.Images.SetKeyName(38, "drop_statistic.bmp");
            // 
            // m_imageCorner
            // 
            this.m_imageCorner.Image = ((System.Drawing.Image)(resources.GetObject("m_imageCorner.Image")));
            this.m_imageCorner.Location = new System.Drawing.Point(328, 48);
            this.m_imageCorner.Name = "m_imageCorner";
            this.m_imageCorner.Size = new System.Drawing.Size(264, 128);
            this.m_imageCorner.TabIndex = 0;
            this.m_imageCorner.TabStop = false;
            // 
            // m_imagesExpand
            // 
            this.m_imagesExpand.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesExpand.ImageStream")));
            this.m_imagesExpand.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesExpand.Images.SetKeyName(0, "");
            this.m_imagesExpand.Images.SetKeyName(1, "");
            // 
            // m_WizardLeft
            // 
            this.m_WizardLeft.Image = ((System.Drawing.Image)(resources.GetObject("m_WizardLeft.Image")));
            this.m_WizardLeft.Location = new System.Drawing.Point(8, 64);
            this.m_WizardLeft.Name = "m_WizardLeft";
            this.m_WizardLeft.Size = new System.Drawing.Size(100, 50);
            this.m_WizardLeft.TabIndex = 1;
            this.m_WizardLeft.TabStop = false;
            // 
            // m_imageWizardStep
            // 
            this.m_imageWizardStep.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageWizardStep.ImageStream")));
            this.m_imageWizardStep.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageWizardStep.Images.SetKeyName(0, "");
            this.m_imageWizardStep.Images.SetKeyName(1, "");
            this.m_imageWizardStep.Images.SetKeyName(2, "");
            this.m_imageWizardStep.Images.SetKeyName(3, "");
            this.m_imageWizardStep.Images.SetKeyName(4, "");
            this.m_imageWizardStep.Images.SetKeyName(5, "");
            this.m_imageWizardStep.Images.SetKeyName(6, "");
            this.m_imageWizardStep.Images.SetKeyName(7, "");
            this.m_imageWizardStep.Images.SetKeyName(8, "");
            // 
            // m_TreeIconsSmall
            // 
            this.m_TreeIconsSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_TreeIconsSmall.ImageStream")));
            this.m_TreeIconsSmall.TransparentColor = System.Drawing.Color.Transparent;
            this.m_TreeIconsSmall.Images.SetKeyName(0, "");
            this.m_TreeIconsSmall.Images.SetKeyName(1, "");
            this.m_TreeIconsSmall.Images.SetKeyName(2, "");
            this.m_TreeIconsSmall.Images.SetKeyName(3, "");
            this.m_TreeIconsSmall.Images.SetKeyName(4, "");
            this.m_TreeIconsSmall.Images.SetKeyName(5, "");
            this.m_TreeIconsSmall.Images.SetKeyName(6, "");
            this.m_TreeIconsSmall.Images.SetKeyName(7, "");
            this.m_TreeIconsSmall.Images.SetKeyName(8, "");
            // 
            // m_TreeIconsLarge
            // 
            this.m_TreeIconsLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_TreeIconsLarge.ImageStream")));
            this.m_TreeIconsLarge.TransparentColor = System.Drawing.Color.Transparent;
            this.m_TreeIconsLarge.Images.SetKeyName(0, "");
            this.m_TreeIconsLarge.Images.SetKeyName(1, "");
            this.m_TreeIconsLarge.Images.SetKeyName(2, "");
            this.m_TreeIconsLarge.Images.SetKeyName(3, "");
            this.m_TreeIconsLarge.Images.SetKeyName(4, "");
            this.m_TreeIconsLarge.Images.SetKeyName(5, "");
            this.m_TreeIconsLarge.Images.SetKeyName(6, "");
            this.m_TreeIconsLarge.Images.SetKeyName(7, "");
            this.m_TreeIconsLarge.Images.SetKeyName(8, "");
            // 
            // m_imageHeader
            // 
            this.m_imageHeader.Image = ((System.Drawing.Image)(resources.GetObject("m_imageHeader.Image")));
            this.m_imageHeader.Location = new System.Drawing.Point(8, 8);
            this.m_imageHeader.Name = "m_imageHeader";
            this.m_imageHeader.Size = new System.Drawing.Size(200, 50);
            this.m_imageHeader.TabIndex = 2;
            this.m_imageHeader.TabStop = false;
            // 
            // m_imageAppIcon
            // 
            this.m_imageAppIcon.Image = ((System.Drawing.Image)(resources.GetObject("m_imageAppIcon.Image")));
            this.m_imageAppIcon.Location = new System.Drawing.Point(112, 64);
            this.m_imageAppIcon.Name = "m_imageAppIcon";
            this.m_imageAppIcon.Size = new System.Drawing.Size(100, 50);
            this.m_imageAppIcon.TabIndex = 3;
            this.m_imageAppIcon.TabStop = false;
            // 
            // m_imageAppName
            // 
            this.m_imageAppName.Image = ((System.Drawing.Image)(resources.GetObject("m_imageAppName.Image")));
            this.m_imageAppName.Location = new System.Drawing.Point(216, 8);
            this.m_imageAppName.Name = "m_imageAppName";
            this.m_imageAppName.Size = new System.Drawing.Size(100, 50);
            this.m_imageAppName.TabIndex = 4;
            this.m_imageAppName.TabStop = false;
            // 
            // m_imagesReportStep
            // 
            this.m_imagesReportStep.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesReportStep.ImageStream")));
            this.m_imagesReportStep.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesReportStep.Images.SetKeyName(0, "");
            this.m_imagesReportStep.Images.SetKeyName(1, "");
            // 
            // m_imagesStatus
            // 
            this.m_imagesStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesStatus.ImageStream")));
            this.m_imagesStatus.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesStatus.Images.SetKeyName(0, "");
            this.m_imagesStatus.Images.SetKeyName(1, "");
            this.m_imagesStatus.Images.SetKeyName(2, "");
            // 
            // m_imagesActions
            // 
            this.m_imagesActions.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesActions.ImageStream")));
            this.m_imagesActions.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesActions.Images.SetKeyName(0, "");
            // 
            // m_imagesNavigate
            // 
            this.m_imagesNavigate.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesNavigate.ImageStream")));
            this.m_imagesNavigate.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesNavigate.Images.SetKeyName(0, "prevPage.bmp");
            this.m_imagesNavigate.Images.SetKeyName(1, "nextPage.bmp");
            // 
            // ImagesContainer
            // 
            this.Controls.Add(this.m_imageAppName);
            this.Controls.Add(this.m_imageAppIcon);
            this.Controls.Add(this.m_imageHeader);
            this.Controls.Add(this.m_WizardLeft);
            this.Controls.Add(this.m_imageCorner);
            this.Name = "ImagesContainer";
            this.Size = new System.Drawing.Size(648, 208);
            ((System.ComponentModel.ISupportInitialize)(this.m_imageCorner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_WizardLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageAppIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageAppName)).EndInit();
            this.ResumeLayout(false);

        }

        public ImageList ReportImages
        {
            get
            {
                return m_imagesReportStep;
            }
        }
        /// <summary>
        /// This list already contains the appended menu images after the base tree icons.
        /// </summary>
        public ImageList TreeIconsSmall
        {
            get
            {
                return m_TreeIconsSmall;
            }
        }
        public ImageList TreeIconsLarge
        {
            get
            {
                return m_TreeIconsLarge;
            }
        }
        public ImageList Actions
        {
            get
            {
                return m_imagesActions;
            }
        }
        public ImageList Modes
        {
            get
            {
                return m_imagesMenu;
            }
        }
        public ImageList Commands
        {
            get
            {
                return m_imagesCommand;
            }
        }
        public ImageList Expands
        {
            get
            {
                return m_imagesExpand;
            }
        }
        public ImageList Statuses
        {
            get
            {
                return m_imagesStatus;
            }
        }
        public Image BottomRightEdge
        {
            get
            {
                return m_imageCorner.Image;
            }
        }
        public Image WizardLeft
        {
            get
            {
                return m_WizardLeft.Image;
            }
        }
        public ImageList WizardSteps
        {
            get
            {
                return m_imageWizardStep;
            }
        }
        public Image HeaderBackground
        {
            get
            {
                return m_imageHeader.Image;
            }
        }
        public Image HeaderAppImage
        {
            get
            {
                return m_imageAppIcon.Image;
            }
        }
        public Image HeaderAppName
        {
            get
            {
                return m_imageAppName.Image;
            }
        }
        public ImageList GridNavigator
        {
            get
            {
                return m_imagesNavigate;
            }
        }

        #region Public

        public void DrawImage(Graphics graphics,  Rectangle bounds, Image image)
        {
            if (image == null)
            {
                return;
            }

            // Centres the image at its native size using integer division: bounds (10,10,40,20)
            // and a 16x16 image give X 22, Y 12 and size 16x16. A larger image gets a negative
            // offset and overflows the bounds rather than being scaled.
            bounds.X += (bounds.Width - image.Width) / 2;
            bounds.Width = image.Width;
            bounds.Y += (bounds.Height - image.Height) / 2;
            bounds.Height = image.Height;
            graphics.DrawImage(image, bounds, new Rectangle(Point.Empty, image.Size), GraphicsUnit.Pixel);
        }

        public int GetCommandIndex(LogCommandType commandType)
        {
            // The enum value is used directly as the index, so LogCommandType values must follow
            // the order of the command image list.
            return (int)commandType;
        }

        public Bitmap GetCommandImage(LogCommandType commandType)
        {
            int index = GetCommandIndex(commandType);

            // Only negative indexes are screened here; a value past the end of the list is not
            // checked.
            if (index < 0)
            {
                return null;
            }
            return Commands.Images[index] as Bitmap;
        }

        public int GetExpandIndex(bool expanded)
        {
            if (expanded)
            {
                // Index 0 is the expanded image and 1 is the collapsed one.
                return 0;
            }
            return 1;
        }

        public Bitmap GetExpandImage(bool expanded)
        {
            int index = GetExpandIndex(expanded);

            if (index < 0)
            {
                return null;
            }
            return Expands.Images[index] as Bitmap;
        }

        public int GetTreeModeImageIndex(int modeImageIndex)
        {
            // Maps a menu image index to its place in the combined small tree list; with 9 base
            // icons, mode image 2 is at index 11.
            return m_treeBaseCount + modeImageIndex;
        }
        #endregion
    }
}
