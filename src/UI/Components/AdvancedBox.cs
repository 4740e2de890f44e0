/*
 * Draws a bordered, collapsible box made of a bold header label, a content panel and a small
 * toggle button. Children added through Controls land in the panel. Double-clicking the box, the
 * header, the panel or any child added while DoubleClickPreview is on toggles the expanded state,
 * and the button does the same. Expand and Collapse only swap the button image and raise
 * PanelExpand or PanelCollapse; any resizing is left to the event handlers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Quest.LogReader.SqlServer.UI.Components
{
	public class AdvancedBox : System.Windows.Forms.UserControl
	{
        private Label lblHead;
        private Panel panel;
		/// <summary>
		/// Starts collapsed, matching image 0 on the button.
		/// </summary>
		private bool m_expanded = false;
		private System.Windows.Forms.ImageList il;
        private System.ComponentModel.IContainer components;

        private System.Drawing.Pen borderPen;
        private DevExpress.XtraEditors.SimpleButton btn;

        private EventHandler e_expand = null;
        
        private EventHandler e_collapse = null;
        
        private bool clickPreview = true;

		public AdvancedBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            lblHead = new Label();
            panel = new Panel();
            this.SuspendLayout();

            lblHead.BackColor = Settings.BoxColor;
            lblHead.ForeColor = Settings.SubHeaderForeColor;
            lblHead.Font = Settings.ColorSchema.FontBold;
            lblHead.Anchor = ((System.Windows.Forms.AnchorStyles)
                (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            // The label at (1,1), 22 high, and the panel at (1,23), 180 high, fill the 224 by 204
            // box except a one-pixel margin on each side (1 + 22 + 180 = 203), where the border is
            // painted.
            lblHead.Location = new System.Drawing.Point(1, 1);
            lblHead.Name = "lblHead";
            lblHead.Size = new System.Drawing.Size(222, 22);
            lblHead.TabIndex = 0;
            lblHead.Text = "Server Space";
            lblHead.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            panel.Dock = System.Windows.Forms.DockStyle.None;
            panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            panel.Location = new System.Drawing.Point(1, 23);
            panel.Name = "panel";
            panel.BackColor = SystemColors.Window;
            panel.Size = new System.Drawing.Size(222, 180);
            panel.TabIndex = 1;

            // base.Controls is needed because this class hides Controls with the panel's
            // collection; going through this.Controls would put the header and panel inside the
            // panel itself.
            base.Controls.Add(lblHead);
            base.Controls.Add(panel);

            this.Name = "AdvancedBox";
            this.Size = new System.Drawing.Size(224, 204);

            btn = new SimpleButton();
            // At x 202 the 16-pixel button lies over the right end of the 222-wide header, so
            // BringToFront keeps it visible, and the right anchor holds it there when the box
            // widens.
            btn.Location = new System.Drawing.Point(202, 4);
            btn.Size = new System.Drawing.Size(16, 16);
            btn.Text = "";
            // il is created by InitializeComponent, which is why that call comes first; image 0
            // marks the collapsed state.
            btn.Image = il.Images[0];
            btn.LookAndFeel.UseDefaultLookAndFeel = false;
            btn.LookAndFeel.UseWindowsXPTheme = false;
            btn.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.UltraFlat;

            btn.BackColor = lblHead.BackColor;
            btn.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            base.Controls.Add(btn);
            btn.BringToFront();

            this.ResumeLayout(false);

            borderPen = new Pen(Settings.ColorSchema.BorderColor);

            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AdvancedBox_Paint);
            this.DoubleClick += new EventHandler(AdvancedBox_DoubleClick);
            this.panel.DoubleClick += new EventHandler(AdvancedBox_DoubleClick);
            this.lblHead.DoubleClick += new EventHandler(AdvancedBox_DoubleClick);
            this.panel.ControlAdded += new ControlEventHandler(panel_ControlAdded);
            btn.Click += new EventHandler(btn_Click);
        }

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedBox));
			this.il = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// il
			// 
			this.il.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("il.ImageStream")));
			this.il.TransparentColor = System.Drawing.Color.Transparent;
			this.il.Images.SetKeyName(0, "");
			this.il.Images.SetKeyName(1, "");
			// 
			// AdvancedBox
			// 
			this.Name = "AdvancedBox";
            this.ResumeLayout(false);

		}

		#region Custom

		public event EventHandler PanelExpand
		{
			add
			{
				e_expand += value;
			}
			remove
			{
				e_expand -= value;
			}
		}


		public event EventHandler PanelCollapse
		{
			add
			{
				e_collapse += value;
			}
			remove
			{
				e_collapse -= value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new Control.ControlCollection Controls
		{
			get { return panel.Controls; }
		}

		[Browsable(true),
		DefaultValue(true)]
		public bool DoubleClickPreview
		{
			get { return clickPreview; }
			set { clickPreview = value; }
		}

		[Browsable(true),
		DefaultValue("")]
		public string Caption
		{
			get { return lblHead.Text; }
			// Trims the value and prefixes two spaces, e.g. ' Logs ' becomes two spaces then
			// 'Logs'; the getter returns it with the spaces, and Trim means null is not accepted.
			set { lblHead.Text = "  " + value.Trim(); }
		}

		[DefaultValue("")]
		public new string Text
		{
			get { return lblHead.Text; }
			set { lblHead.Text = value; }
		}

		[Browsable(false)]
		public bool Expanded
		{
			get { return m_expanded; }
		}

		
		/// <summary>
		/// Does nothing when already expanded, so PanelExpand fires once per state change.
		/// </summary>
		public void Expand()
		{
            if (!m_expanded)
            {
                m_expanded = true;
                btn.Image = il.Images[1];

                if (this.e_expand != null)
                    this.e_expand(this, EventArgs.Empty);
            }
		}
		
		public void Collapse()
		{
            // Mirrors Expand: raises PanelCollapse only on a real change and restores image 0.
            if (m_expanded)
            {
                m_expanded = false;
                btn.Image = il.Images[0];

                if (this.e_collapse != null)
                    this.e_collapse(this, EventArgs.Empty);
            }
		}


		private void AdvancedBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Width and height minus one keep the right and bottom lines inside the client area,
            // e.g. a 224-wide box draws its right edge at x 223.
            e.Graphics.DrawRectangle(borderPen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
		
		private void AdvancedBox_DoubleClick(object sender, EventArgs e)
        {
            if (Expanded == false)
                Expand();
            else
                Collapse();
		}
		
		private void panel_ControlAdded(object sender, System.Windows.Forms.ControlEventArgs e)
		{
			// The flag is checked at add time, so changing DoubleClickPreview later adds or
			// removes no handlers on existing children.
			if (clickPreview)
				e.Control.DoubleClick += new EventHandler(AdvancedBox_DoubleClick);
		}

		private void btn_Click(object sender, EventArgs e)
		{
			// Reuses the double-click toggle, then moves focus to the panel.
			AdvancedBox_DoubleClick(null, EventArgs.Empty);
			panel.Focus();
		}
		#endregion
	}
}
