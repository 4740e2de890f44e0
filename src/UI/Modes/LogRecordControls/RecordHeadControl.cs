/*
 * A header strip for the log record view that shows a title for either a transaction or a single
 * log record, a warning icon whose tooltip lists the record's warnings, and a link describing the
 * record's reconstruct state. ShowRecord stores the record and object info and rebuilds all three
 * parts from them and from the ShowOperation and ShowReconstruct flags. Setting either flag calls
 * ShowRecord again with the stored values, so the change shows at once. ShowTransaction clears the
 * stored record and hides the icon and link. Clicking the linked part of the text raises
 * ReconstructClick, and the control paints its own gradient background with gray lines at the top
 * and bottom.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Support;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	public class RecordHeadControl : UserControl
	{
		public RecordHeadControl()
		{
			this.InitializeComponent();
			
			this.BackColor = Color.FromArgb(205, 233, 254);
		}
		
		#region Component Designer generated code
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordHeadControl));
            this.m_lnkReconstruct = new System.Windows.Forms.LinkLabel();
            this.m_picWarning = new System.Windows.Forms.PictureBox();
            this.m_toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.m_lblTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_picWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // m_lnkReconstruct
            // 
            this.m_lnkReconstruct.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_lnkReconstruct, "m_lnkReconstruct");
            this.m_lnkReconstruct.Name = "m_lnkReconstruct";
            this.m_lnkReconstruct.TabStop = true;
            this.m_lnkReconstruct.UseCompatibleTextRendering = true;
            this.m_lnkReconstruct.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkReconstruct_LinkClicked);
            // 
            // m_picWarning
            // 
            this.m_picWarning.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_picWarning, "m_picWarning");
            this.m_picWarning.Name = "m_picWarning";
            this.m_picWarning.TabStop = false;
            // 
            // m_toolTips
            // 
            this.m_toolTips.AutomaticDelay = 0;
            this.m_toolTips.AutoPopDelay = 500000;
            this.m_toolTips.InitialDelay = 100;
            this.m_toolTips.ReshowDelay = 100;
            this.m_toolTips.ShowAlways = true;
            // 
            // m_lblTitle
            // 
            this.m_lblTitle.AutoEllipsis = true;
            this.m_lblTitle.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_lblTitle, "m_lblTitle");
            this.m_lblTitle.Name = "m_lblTitle";
            // 
            // RecordHeadControl
            // 
            this.Controls.Add(this.m_lblTitle);
            this.Controls.Add(this.m_picWarning);
            this.Controls.Add(this.m_lnkReconstruct);
            resources.ApplyResources(this, "$this");
            this.ForeColor = System.Drawing.SystemColors.InfoText;
            this.Name = "RecordHeadControl";
            ((System.ComponentModel.ISupportInitialize)(this.m_picWarning)).EndInit();
            this.ResumeLayout(false);

		}
		
		#endregion
        #region Fields

        private LinkLabel m_lnkReconstruct;
        private PictureBox m_picWarning;
        private ToolTip m_toolTips;
        private Label m_lblTitle;

        private IContainer components = null;
        private LogRecord m_logRecord = null;
        private ObjectInfo m_objectInfo = null;
        /// <summary>
        /// Backing delegate for the ReconstructClick event; it stays null while no handler is
        /// attached, which OnReconstructClick checks before invoking.
        /// </summary>
        private EventHandler e_reconstructClick;

        /// <summary>
        /// Both display flags start true; changing either through its property re-renders the
        /// header from the stored record.
        /// </summary>
        private bool m_showReconstruct = true;

        private bool m_showOperation = true;

        #endregion
		#region Properties
		
		public ObjectInfo ObjectInfo
		{
			get
			{
				return this.m_objectInfo;
			}
		}
		
		public LogRecord LogRecord
		{
			get
			{
				return this.m_logRecord;
			}
		}
		
		public bool ShowReconstruct
		{
			get
			{
				return this.m_showReconstruct;
			}
			set
			{
				this.m_showReconstruct = value;
				// Re-render with the stored values. After ShowTransaction these are null, so
				// setting the flag then replaces the transaction title with the generic record
				// title.
				this.ShowRecord(this.m_logRecord, this.m_objectInfo);
			}
		}
		
		public bool ShowOperation
		{
			get
			{
				return this.m_showOperation;
			}
			set
			{
				this.m_showOperation = value;
				this.ShowRecord(this.m_logRecord, this.m_objectInfo);
			}
		}
		
		#endregion
				
		#region Events
		
		public event EventHandler ReconstructClick
		{
			add
			{
				this.e_reconstructClick += value;
			}
			remove
			{
				this.e_reconstructClick -= value;
			}
		}
		
		#endregion

        #region Methods

        public void ShowTransaction(LogTransaction transaction)
        {
            // Clearing these makes LogRecord and ObjectInfo return null while a transaction is
            // shown. The title is updated here and the record's icon and link are hidden.
            m_logRecord = null;
            m_objectInfo = null;
            m_picWarning.Visible = false;
            m_lnkReconstruct.Visible = false;

            // A null transaction leaves the title empty rather than showing the generic record
            // title.
            if (transaction != null)
                m_lblTitle.Text = Settings.GetString("Title_TransactionID", transaction.TransactionID);
            else
                m_lblTitle.Text = string.Empty;
        }

        /// <summary>
        /// The title is chosen in order. With ShowOperation off, a record whose PageID is valid is
        /// titled by page and slot. Otherwise a missing record, missing object info or
        /// ShowOperation off gives the generic title. Only when all three allow it is the title
        /// taken from the command type. The warning icon and reconstruct link are then set
        /// independently of the title.
        /// </summary>
        public void ShowRecord(LogRecord logRecord, ObjectInfo objectInfo)
        {
            m_logRecord = logRecord;
            m_objectInfo = objectInfo;

            if (logRecord != null && !m_showOperation && logRecord.IsPropertyValid("PageID"))
                m_lblTitle.Text = Settings.GetString("Title_RecordInfo_PageID", logRecord.PageID, logRecord.SlotID);
            else if (m_objectInfo == null || logRecord == null || !m_showOperation)
                m_lblTitle.Text = Settings.GetString("Title_RecordInfo");
            else
            {
                LogCommandType commandType = logRecord.CommandType;

                // Row-level commands name the affected object. Any other command is titled from
                // its DDL info, preferring the old object's name over the new one, so a command
                // with both set shows the old name; with neither set, or no DDL info, the generic
                // title is used.
                switch (commandType)
                {
                    case LogCommandType.RowDelete:
                        m_lblTitle.Text = Settings.GetString("Title_DeleteRow", logRecord.ObjectName);
                        break;
                    case LogCommandType.RowUpdate:
                        m_lblTitle.Text = Settings.GetString("Title_UpdateRow", logRecord.ObjectName);
                        break;
                    case LogCommandType.RowInsert:
                        m_lblTitle.Text = Settings.GetString("Title_InsertRow", logRecord.ObjectName);
                        break;
                    default:

                        if (logRecord.DDLInfo != null)
                        {
                            if (logRecord.DDLInfo.OldObjectInfo != null)
                                m_lblTitle.Text = Settings.GetString("Title_CommandDDL", logRecord.CommandName, logRecord.DDLInfo.OldObjectInfo.Name);
                            else if (logRecord.DDLInfo.NewObjectInfo != null)
                                m_lblTitle.Text = Settings.GetString("Title_CommandDDL", logRecord.CommandName, logRecord.DDLInfo.NewObjectInfo.Name);
                            else
                                m_lblTitle.Text = Settings.GetString("Title_RecordInfo");
                        }
                        else
                        {
                            m_lblTitle.Text = Settings.GetString("Title_RecordInfo");
                        }

                        break;
                }
            }

            string[] warnings = null;

            if (m_logRecord != null)
                warnings = m_logRecord.GetWarnings();

            // The icon shows only when the record returns at least one warning, and the tooltip
            // gets all warnings joined into one string; SendToBack moves the icon to the bottom of
            // the z-order, behind the title and link.
            if (warnings != null && warnings.Length > 0)
            {
                m_picWarning.Visible = true;
                m_picWarning.SendToBack();
                m_toolTips.SetToolTip(m_picWarning, ConvertHelper.StringArrayToString(warnings));
            }
            else
            {
                m_picWarning.Visible = false;
            }

            // The link appears only for a stored data-change record that has object info while
            // ShowReconstruct is on; with ShowOperation on, the record must also be DML, otherwise
            // the link is hidden.
            if (m_showReconstruct && m_logRecord != null && m_objectInfo != null && m_logRecord.IsDataChange)
            {
                if (!m_showOperation || m_logRecord.IsDML)
                {
                    // Only the NotReconstructed state makes part of the text clickable; every
                    // other state sets an empty LinkArea, so its text has no clickable part.
                    if (m_logRecord.ReconstructState == ReconstructState.Reconstructed)
                    {
                        m_lnkReconstruct.Text = Settings.GetString("Title_Reconstructed");
                        m_lnkReconstruct.LinkArea = new LinkArea(0, 0);
                        m_lnkReconstruct.ForeColor = this.ForeColor;
                    }
                    else if (m_logRecord.ReconstructState == ReconstructState.NotReconstructed)
                    {
                        // The template holds a {0} placeholder for the button text. The link
                        // starts where {0} sits in the template and spans the button text's
                        // length, e.g. template "Not reconstructed. {0}" and button "Reconstruct"
                        // give a link from index 19 of length 11.
                        string templateTitle = Settings.GetString("Title_NotReconstructed");
                        string linkTitle = Settings.GetString("Button_Reconstruct");

                        m_lnkReconstruct.Text = string.Format(templateTitle, linkTitle);
                        m_lnkReconstruct.LinkArea = new LinkArea(templateTitle.IndexOf("{0}"), linkTitle.Length);
                        m_lnkReconstruct.ForeColor = this.ForeColor;
                    }
                    else if (m_logRecord.ReconstructState == ReconstructState.NotReconstruable)
                    {
                        m_lnkReconstruct.Text = Settings.GetString("Title_Unreconstruable");
                        m_lnkReconstruct.LinkArea = new LinkArea(0, 0);
                        m_lnkReconstruct.ForeColor = Color.Red;
                    }
                    else if (m_logRecord.ReconstructState == ReconstructState.UnderReconstruction)
                    {
                        m_lnkReconstruct.Text = Settings.GetString("Title_UnderReconstruction");
                        m_lnkReconstruct.LinkArea = new LinkArea(0, 0);
                        m_lnkReconstruct.ForeColor = this.ForeColor;
                    }
                    else
                    {
                        // Any other state leaves the link visible but with empty text.
                        m_lnkReconstruct.Text = string.Empty;
                        m_lnkReconstruct.LinkArea = new LinkArea(0, 0);
                        m_lnkReconstruct.ForeColor = this.ForeColor;
                    }

                    m_lnkReconstruct.Visible = true;
                }
                else
                {
                    m_lnkReconstruct.Visible = false;
                }
            }
            else
            {
                m_lnkReconstruct.Visible = false;
            }
        }

        #endregion

        #region Triggers

        /// <summary>
        /// Raises ReconstructClick with this control as sender; does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnReconstructClick(EventArgs e)
        {
            if (e_reconstructClick != null)
                e_reconstructClick(this, e);
        }

        /// <summary>
        /// Draws one-pixel gray lines along the top and bottom edges. The -1 keeps them inside the
        /// client area, e.g. a height of 30 puts the bottom line at y 29.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle rectControl = this.ClientRectangle;

            Pen penGray = new Pen(new SolidBrush(Color.FromKnownColor(KnownColor.GrayText)), 1);
            e.Graphics.DrawLine(penGray, rectControl.X, rectControl.Y, rectControl.X + rectControl.Width - 1, rectControl.Y);
            e.Graphics.DrawLine(penGray, rectControl.X, rectControl.Y + rectControl.Height - 1, rectControl.X + rectControl.Width - 1, rectControl.Y + rectControl.Height - 1);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle rectControl = this.ClientRectangle;
            // The gradient rectangle is one pixel wide and as tall as the control, so colors vary
            // only vertically, lighter at the top. Filling the whole client rectangle spreads it
            // across the width. The base method is not called, so this gradient replaces the
            // BackColor fill.
            Brush brsGradient = new LinearGradientBrush(new Rectangle(0, 0, 1, rectControl.Height), Color.FromArgb(219, 239, 254), Color.FromArgb(162, 214, 254), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(brsGradient, rectControl);
        }

        protected override void OnResize(EventArgs e)
        {
            // Invalidate the whole control so the gradient and edge lines are redrawn for the new
            // size, not only the newly exposed area.
            this.Invalidate();

            base.OnResize(e);
        }

        /// <summary>
        /// Link clicks are forwarded as ReconstructClick with empty event args.
        /// </summary>
        private void m_lnkReconstruct_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.OnReconstructClick(EventArgs.Empty);
        }

        #endregion
    }
}
