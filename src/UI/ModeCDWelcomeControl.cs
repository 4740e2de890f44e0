/*
 * Presents a static welcome page inside the mode host. InitializeComponent builds a fixed panel of
 * titled labels and item labels from resources. The constructor then shows or hides a top strip
 * and colors it from the active color schema. The mode properties supply a name, a localized
 * caption and a description copied from the currently selected tree node. ResetData only stores
 * the reader it is given.
 */
#region Using directives

using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.TreeObjects;

#endregion

namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	///	Client area control for welcome mode.
	/// </summary>
    public class ModeCDWelcomeControl : ModeControlBase, IModeHandler
    {
		#region Fields (9)

		/// <summary>
		/// Assigned by ResetData on every reset; it stays null until the first call and becomes
		/// null again whenever a null reader is passed.
		/// </summary>
		protected LogReaderSQL m_reader = null;
		private Components.ExtensionPanel m_panelMain;
		private Label m_lblLine;
		private Label m_lblTitle;
		private Components.GradientLabel m_lblDescr;
		private Label label1;
		private Label label2;
		private Components.ItemLabel itemLabel1;
		private Components.ItemLabel itemLabel2;
		private Components.ItemLabel itemLabel3;
		private Components.ItemLabel itemLabel4;
		private Components.ItemLabel itemLabel5;
		private Label m_lblTop;
		private Components.ItemLabel itemLabel6;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion Fields 

		#region Constructors (1)

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public ModeCDWelcomeControl( bool showTopLine )
		{
			// Required initialization
			InitializeComponent();

            // Must come after InitializeComponent, because m_lblTop is created there; touching it
            // earlier would throw a null reference.
            m_lblTop.Visible = showTopLine;
            m_lblTop.BackColor = Settings.ColorSchema.TitleActiveBackColor;
        }

		#endregion Constructors 

		#region Properties (4)

		/// <summary>
		/// Starts at the direct parent, so the control itself is never returned, and climbs until
		/// an ancestor implements IModeHandler; the result is null when the control is unparented
		/// or no ancestor qualifies.
		/// </summary>
		private IModeHandler mainModeHandler
		{
			get
			{
				Control ctrl = this.Parent;
				while (ctrl != null && !(ctrl is IModeHandler))
					ctrl = ctrl.Parent;
				return ctrl as IModeHandler;
			}
		} // mainModeHandler

        public override string ModeName
        {
            get { return "Welcome"; }
        } // ModeName

        public override string ModeCaption
        {
            get { return Settings.GetString("Title_Welcome"); }
        } // ModeCaption

        public override string ModeDescription
        {
            get
            {
                // Both checks matter: the container may be absent before hosting, or may have no
                // node selected, and either case yields an empty string rather than null.
                if (MainContainer != null && MainContainer.CurrentNode != null)
                    return MainContainer.CurrentNode.Text;

                return string.Empty;
            }
        }

        public override int ModeImageIndex
        {
            get { return 10 /* Empty page*/; }
        } // ModeImageIndex 

		/// <summary>
		/// Returning false lets this page be shown while no connection is open.
		/// </summary>
		public override bool ConnectionNeed
		{
			get { return false; }
		} // ConnectionNeed

		#endregion Properties 

		#region Methods (11)
		#region Public Methods (3) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit dispose; during finalization only
			// the base cleanup runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Call when mode enter to "inactive" state for free resources if needed.
		/// </summary>
		public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
		{
			// The reason is ignored, so every kind of reset simply replaces the stored reader.
			m_reader = reader;
		} // ResetData  

		#endregion Public Methods 
		#region Private Methods (8) 

		#region ComponentDesigner

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ModeCDWelcomeControl ) );
			m_panelMain = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
			itemLabel6 = new Quest.LogReader.SqlServer.UI.Components.ItemLabel();
			itemLabel5 = new Quest.LogReader.SqlServer.UI.Components.ItemLabel();
			itemLabel4 = new Quest.LogReader.SqlServer.UI.Components.ItemLabel();
			itemLabel3 = new Quest.LogReader.SqlServer.UI.Components.ItemLabel();
			itemLabel2 = new Quest.LogReader.SqlServer.UI.Components.ItemLabel();
			itemLabel1 = new Quest.LogReader.SqlServer.UI.Components.ItemLabel();
			label2 = new Label();
			label1 = new Label();
			m_lblDescr = new Quest.LogReader.SqlServer.UI.Components.GradientLabel();
			m_lblLine = new Label();
			m_lblTitle = new Label();
			m_lblTop = new Label();
			m_panelMain.SuspendLayout();
			SuspendLayout();
			// 
			// m_panelMain
			// 
			resources.ApplyResources( m_panelMain, "m_panelMain" );
			m_panelMain.Controls.Add( itemLabel6 );
			m_panelMain.Controls.Add( itemLabel5 );
			m_panelMain.Controls.Add( itemLabel4 );
			m_panelMain.Controls.Add( itemLabel3 );
			m_panelMain.Controls.Add( itemLabel2 );
			m_panelMain.Controls.Add( itemLabel1 );
			m_panelMain.Controls.Add( label2 );
			m_panelMain.Controls.Add( label1 );
			m_panelMain.Controls.Add( m_lblDescr );
			m_panelMain.Controls.Add( m_lblLine );
			m_panelMain.Controls.Add( m_lblTitle );
			m_panelMain.Name = "m_panelMain";
			m_panelMain.ShowBorder = false;
			m_panelMain.ShowEdge = true;
			// 
			// itemLabel6
			// 
			resources.ApplyResources( itemLabel6, "itemLabel6" );
			itemLabel6.BackColor = Color.Transparent;
			itemLabel6.ImageItem = ( (Image)( resources.GetObject( "itemLabel6.ImageItem" ) ) );
			itemLabel6.ImageItemDisabled = null;
			itemLabel6.Name = "itemLabel6";
			// 
			// itemLabel5
			// 
			resources.ApplyResources( itemLabel5, "itemLabel5" );
			itemLabel5.BackColor = Color.Transparent;
			itemLabel5.ImageItem = ( (Image)( resources.GetObject( "itemLabel5.ImageItem" ) ) );
			itemLabel5.ImageItemDisabled = null;
			itemLabel5.Name = "itemLabel5";
			// 
			// itemLabel4
			// 
			resources.ApplyResources( itemLabel4, "itemLabel4" );
			itemLabel4.BackColor = Color.Transparent;
			itemLabel4.ImageItem = ( (Image)( resources.GetObject( "itemLabel4.ImageItem" ) ) );
			itemLabel4.ImageItemDisabled = null;
			itemLabel4.Name = "itemLabel4";
			// 
			// itemLabel3
			// 
			resources.ApplyResources( itemLabel3, "itemLabel3" );
			itemLabel3.BackColor = Color.Transparent;
			itemLabel3.ImageItem = ( (Image)( resources.GetObject( "itemLabel3.ImageItem" ) ) );
			itemLabel3.ImageItemDisabled = null;
			itemLabel3.Name = "itemLabel3";
			// 
			// itemLabel2
			// 
			resources.ApplyResources( itemLabel2, "itemLabel2" );
			itemLabel2.BackColor = Color.Transparent;
			itemLabel2.ImageItem = ( (Image)( resources.GetObject( "itemLabel2.ImageItem" ) ) );
			itemLabel2.ImageItemDisabled = null;
			itemLabel2.Name = "itemLabel2";
			// 
			// itemLabel1
			// 
			resources.ApplyResources( itemLabel1, "itemLabel1" );
			itemLabel1.BackColor = Color.Transparent;
			itemLabel1.ImageItem = ( (Image)( resources.GetObject( "itemLabel1.ImageItem" ) ) );
			itemLabel1.ImageItemDisabled = null;
			itemLabel1.Name = "itemLabel1";
			// 
			// label2
			// 
			resources.ApplyResources( label2, "label2" );
			label2.BackColor = Color.Transparent;
			label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources( label1, "label1" );
			label1.BackColor = Color.Transparent;
			label1.ForeColor = Color.FromArgb( ( (int)( ( (byte)( 46 ) ) ) ), ( (int)( ( (byte)( 87 ) ) ) ), ( (int)( ( (byte)( 137 ) ) ) ) );
			label1.Name = "label1";
			// 
			// m_lblDescr
			// 
			m_lblDescr.BackColor = Color.FromArgb( ( (int)( ( (byte)( 221 ) ) ) ), ( (int)( ( (byte)( 237 ) ) ) ), ( (int)( ( (byte)( 251 ) ) ) ) );
			m_lblDescr.BackColor2 = Color.White;
			resources.ApplyResources( m_lblDescr, "m_lblDescr" );
			m_lblDescr.GradientIndent = 20;
			m_lblDescr.Name = "m_lblDescr";
			m_lblDescr.UseMnemonic = false;
			// 
			// m_lblLine
			// 
			m_lblLine.BackColor = Color.FromArgb( ( (int)( ( (byte)( 159 ) ) ) ), ( (int)( ( (byte)( 185 ) ) ) ), ( (int)( ( (byte)( 213 ) ) ) ) );
			resources.ApplyResources( m_lblLine, "m_lblLine" );
			m_lblLine.Name = "m_lblLine";
			// 
			// m_lblTitle
			// 
			resources.ApplyResources( m_lblTitle, "m_lblTitle" );
			m_lblTitle.BackColor = Color.Transparent;
			m_lblTitle.ForeColor = Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 106 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ) );
			m_lblTitle.Name = "m_lblTitle";
			// 
			// m_lblTop
			// 
			resources.ApplyResources( m_lblTop, "m_lblTop" );
			m_lblTop.Name = "m_lblTop";
			// 
			// ModeCDWelcomeControl
			// 
			BackColor = Color.White;
			Controls.Add( m_panelMain );
			Controls.Add( m_lblTop );
			Name = "ModeCDWelcomeControl";
			resources.ApplyResources( this, "$this" );
			m_panelMain.ResumeLayout( false );
			m_panelMain.PerformLayout();
			ResumeLayout( false );

		}
		#endregion

		#endregion Private Methods 
#endregion Methods 
}
}
