/*
 * Builds a landscape print page that shows a picture of a Windows Forms control under a header
 * with a title, a subtitle, a right-aligned label and a rule line. InitializeReport fills the
 * header from a multi-line caption and captures the control with GetControlImage. On each document
 * build, CreatePSDocument compares the printable area with the one from the previous build. When
 * it differs, ResizeReport moves or stretches the header controls and resizes the picture. A
 * change of page settings in the preview is saved to Settings and triggers a rebuild.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;

using System.Windows.Forms;

using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Templates;

namespace Quest.LogReader.SqlServer.UI.Reports
{
	/// <summary>
	/// Summary description for PageReport.
	/// </summary>
	public class PageReport : XtraReport
	{
		private DevExpress.XtraReports.UI.DetailBand Detail;
		private DevExpress.XtraReports.UI.PageHeaderBand PageHeader;
		private DevExpress.XtraReports.UI.XRLabel m_lblReportName;
		private DevExpress.XtraReports.UI.XRLine m_lineHeader;
		private DevExpress.XtraReports.UI.XRLabel m_lblSubtitle;
		private DevExpress.XtraReports.UI.XRLabel m_picLogo;
		private DevExpress.XtraReports.UI.XRPictureBox m_picControl;
		private DevExpress.XtraReports.UI.XRControlStyle Style2;
		private DevExpress.XtraReports.UI.XRControlStyle Style1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private const int WM_PRINT		= 0x0317;
		private const int WM_PRINTCLIENT = 0x0318;
		private const int PRF_CLIENT	= 0x0004 ;
		private const int PRF_CHILDREN	= 0x0010;

		[System.Runtime.InteropServices.DllImport ("user32.dll", EntryPoint = "SendMessage")]
		private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr dc, int opts);

		public PageReport()
		{
			InitializeComponent();

			// The paper kind stored in Settings replaces the designer's A4, first on the printing
			// system and then on the report, so the two agree.
			PrintingSystem.PageSettings.PaperKind	= Settings.PaperKind;
			PaperKind								= PrintingSystem.PageSettings.PaperKind;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = Quest.LogReader.SqlServer.UI.Components.LocaleManager.GetResources(typeof(PageReport));
			this.Style2 = new DevExpress.XtraReports.UI.XRControlStyle();
			this.Style1 = new DevExpress.XtraReports.UI.XRControlStyle();
			this.Detail = new DevExpress.XtraReports.UI.DetailBand();
			this.m_picControl = new DevExpress.XtraReports.UI.XRPictureBox();
			this.PageHeader = new DevExpress.XtraReports.UI.PageHeaderBand();
			this.m_picLogo = new DevExpress.XtraReports.UI.XRLabel();
			this.m_lblSubtitle = new DevExpress.XtraReports.UI.XRLabel();
			this.m_lineHeader = new DevExpress.XtraReports.UI.XRLine();
			this.m_lblReportName = new DevExpress.XtraReports.UI.XRLabel();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			// 
			// Style2
			// 
			this.Style2.Name = "Style2";
			// 
			// Style1
			// 
			this.Style1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(219)), ((System.Byte)(239)), ((System.Byte)(254)));
			this.Style1.Name = "Style1";
			this.Style1.StyleUsing.UseBorderColor = false;
			this.Style1.StyleUsing.UseBorders = false;
			this.Style1.StyleUsing.UseBorderWidth = false;
			this.Style1.StyleUsing.UseFont = false;
			this.Style1.StyleUsing.UseForeColor = false;
			// 
			// Detail
			// 
			this.Detail.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
																						this.m_picControl});
			this.Detail.Height = 334;
			this.Detail.Name = "Detail";
			// 
			// m_picControl
			// 
			this.m_picControl.Image = ((System.Drawing.Image)(resources.GetObject("m_picControl.Image")));
			this.m_picControl.Location = new System.Drawing.Point(0, 0);
			this.m_picControl.Name = "m_picControl";
			this.m_picControl.Size = new System.Drawing.Size(1050, 329);
			this.m_picControl.Sizing = DevExpress.XtraPrinting.ImageSizeMode.Squeeze;
			// 
			// PageHeader
			// 
			this.PageHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
																							this.m_picLogo,
																							this.m_lblSubtitle,
																							this.m_lineHeader,
																							this.m_lblReportName});
			this.PageHeader.Height = 60;
			this.PageHeader.Name = "PageHeader";
			this.PageHeader.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
			// 
			// m_picLogo
			// 
			this.m_picLogo.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.m_picLogo.Location = new System.Drawing.Point(677, 0);
			this.m_picLogo.Multiline = true;
			this.m_picLogo.Name = "m_picLogo";
			this.m_picLogo.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
			this.m_picLogo.ParentStyleUsing.UseFont = false;
			this.m_picLogo.Size = new System.Drawing.Size(367, 60);
			this.m_picLogo.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
			// 
			// m_lblSubtitle
			// 
			this.m_lblSubtitle.CanShrink = true;
			this.m_lblSubtitle.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.m_lblSubtitle.Location = new System.Drawing.Point(0, 33);
			this.m_lblSubtitle.Name = "m_lblSubtitle";
			this.m_lblSubtitle.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
			this.m_lblSubtitle.ParentStyleUsing.UseFont = false;
			this.m_lblSubtitle.Size = new System.Drawing.Size(667, 24);
			// 
			// m_lineHeader
			// 
			this.m_lineHeader.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(137)), ((System.Byte)(182)), ((System.Byte)(224)));
			this.m_lineHeader.Location = new System.Drawing.Point(0, 58);
			this.m_lineHeader.Name = "m_lineHeader";
			this.m_lineHeader.ParentStyleUsing.UseForeColor = false;
			this.m_lineHeader.Size = new System.Drawing.Size(1046, 2);
			// 
			// m_lblReportName
			// 
			this.m_lblReportName.CanShrink = true;
			this.m_lblReportName.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.m_lblReportName.Location = new System.Drawing.Point(0, 0);
			this.m_lblReportName.Name = "m_lblReportName";
			this.m_lblReportName.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
			this.m_lblReportName.ParentStyleUsing.UseFont = false;
			this.m_lblReportName.Size = new System.Drawing.Size(667, 32);
			// 
			// PageReport
			// 
			this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
																		 this.Detail,
																		 this.PageHeader});
			this.Font = new System.Drawing.Font("Tahoma", 10F);
			this.Landscape = true;
			this.Margins = new System.Drawing.Printing.Margins(60, 60, 60, 60);
			this.PageHeight = 827;
			this.PageWidth = 1169;
			this.PaperKind = System.Drawing.Printing.PaperKind.A4;
			this.StyleSheet.AddRange(new DevExpress.XtraReports.UI.XRControlStyle[] {
																						this.Style2,
																						this.Style1});
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();

		}
		#endregion

		public void InitializeReport(Control control, string name)
		{
			// CR characters are dropped so CRLF and LF captions split the same way. Example:
			// "Log\r\nServer A\r\nDB 1" gives the title "Log" and a subtitle of "Server A" and "DB
			// 1" on two lines.
			string[] names		= name.Replace("\r", "").Split('\n');

			m_lblReportName.Text = names[0];
			Name				= names[0];
			for (int i = 1; i < names.Length; i++)
			{
				if (i > 1)
				{
					m_lblSubtitle.Text += Environment.NewLine;
				}
				m_lblSubtitle.Text += names[i];
			}

			m_picLogo.Lines		= new string[] { "Quest", Settings.AppName };
			m_picControl.Image	= GetControlImage(control);
			// 1049 by 707 is the area inside the margins: PageWidth 1169 and PageHeight 827, less
			// 60 on each side. The picture fills that area below the 60-high header, so its height
			// is 647.
			m_picControl.Width	= 1049;
			m_picControl.Height	= 707 - PageHeader.Height;
		}

		#region Resize

		/// <summary>
		/// Printable width and height from the previous build and from the current one; m_oldWidth
		/// of zero means no build has happened yet.
		/// </summary>
		int m_oldWidth, m_newWidth;
		int m_oldHeight, m_newHeight;

		protected virtual void ResizeReport()
		{
			Anchor(m_lblReportName,	AnchorStyles.Left | AnchorStyles.Right);
			Anchor(m_lblSubtitle,	AnchorStyles.Left | AnchorStyles.Right);
			Anchor(m_picLogo,		AnchorStyles.Right);
			Anchor(m_lineHeader,	AnchorStyles.Left | AnchorStyles.Right);
			m_picControl.Width	= m_newWidth;
			m_picControl.Height	= m_newHeight - PageHeader.Height;
		}

		[Obsolete("Use CreatePSDocument(PrintingSystem, Action0) overload.")]
		protected override DevExpress.XtraPrinting.Native.PSDocument CreatePSDocument(PrintingSystemBase ps, MethodInvoker afterBuildPages)
		{
			// The first build records the designed size without reading the page, so nothing
			// moves. Later builds use page bounds minus margins. Example: if the width falls from
			// 1049 to 749, the labels and rule become 300 narrower and the logo label moves 300 to
			// the left.
			if (m_oldWidth == 0)
			{
				m_oldWidth	= 1049;
				m_oldHeight	= 707;
				m_newWidth	= m_oldWidth;
				m_newHeight	= m_oldHeight;
			}
			else
			{
				m_newWidth	= ps.PageBounds.Width  - ps.PageMargins.Left - ps.PageMargins.Right;
				m_newHeight	= ps.PageBounds.Height - ps.PageMargins.Top - ps.PageMargins.Bottom;
				if (m_oldWidth != m_newWidth || m_oldHeight != m_newHeight)
				{
					ResizeReport();
					m_oldWidth	= m_newWidth;
					m_oldHeight	= m_newHeight;
				}
			}

			// Removing before adding leaves exactly one handler attached, however often the
			// document is built.
			ps.PageSettingsChanged -= new EventHandler(PrintingSystem_PageSettingsChanged);
			ps.PageSettingsChanged += new EventHandler(PrintingSystem_PageSettingsChanged);

			return base.CreatePSDocument (ps, afterBuildPages);
		}

		private void PrintingSystem_PageSettingsChanged(object sender, System.EventArgs e)
		{
			// Saving the paper kind lets the constructor of later reports start with it.
			// PaperName, Margins and Landscape are then copied to the report before the rebuild.
			Settings.PaperKind	= PrintingSystem.PageSettings.PaperKind;
			Settings.SaveOptions();
			PaperKind			= Settings.PaperKind;

			PaperName			= PrintingSystem.PageSettings.PaperName;
			Margins				= PrintingSystem.PageSettings.Margins;
			Landscape			= PrintingSystem.PageSettings.Landscape;
			CreateDocument();
		}

		protected void Anchor(XRControl control, AnchorStyles style)
		{
			// Nothing changes unless the width changed. Left with Right widens the control by the
			// difference, Right alone shifts it by the difference, and Left alone leaves it in
			// place. Height is never adjusted here.
			if (m_oldWidth != m_newWidth)
			{
				int left			= control.Left;
				int width			= control.Width;

				if ((style & AnchorStyles.Left) != 0 && (style & AnchorStyles.Right) != 0)
				{
					width			+= m_newWidth - m_oldWidth;
				}
				else if ((style & AnchorStyles.Left) == 0 && (style & AnchorStyles.Right) != 0)
				{
					left			+= m_newWidth - m_oldWidth;
				}

				control.Left	= left;
				control.Width	= width;
			}
		}
		#endregion

		#region Capturing System.Windows.Form.Control

		/// <summary>
		/// DrawToBitmap draws only this control under Mono. Each visible child is therefore
		/// captured recursively and drawn at its Location. Children of zero size are skipped,
		/// because a Bitmap cannot have a zero dimension. The caller owns the returned bitmap.
		/// </summary>
		public Bitmap GetControlImage(Control control)
		{
			Size size = control.Size;
			// The top-level control gets no size check, so it needs a nonzero width and height. On
			// any failure the catch disposes the unfinished bitmap before rethrowing.
			Bitmap bmp = new Bitmap(size.Width, size.Height);
			try
			{
				control.DrawToBitmap(bmp, new Rectangle(Point.Empty, size));
				Graphics g = Graphics.FromImage(bmp);
				try
				{
					if (control.HasChildren)
					{
						// The last child is the lowest, so the children are drawn from the last to the first.
						for (int i = control.Controls.Count - 1; i >= 0; i--)
						{
							Control c = control.Controls[i];
							if (c.Visible && c.Size.Width != 0 && c.Size.Height != 0)
							{
								Bitmap img = GetControlImage(c);
								g.DrawImageUnscaled(img, c.Location);
								img.Dispose();
							}
						}
					}
				}
				finally
				{
					g.Dispose();
				}
			}
			catch
			{
				bmp.Dispose();
				throw;
			}

			return bmp;

		}
		#endregion
	}
}
