/*
 * Splitter that forces an immediate repaint whenever it moves, is being dragged, changes size or
 * lays out; both move events share one handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
	public class AdvancedSplitter : System.Windows.Forms.Splitter
	{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.PictureBox m_pictureBox;

		public AdvancedSplitter()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AdvancedSplitter));
			this.m_pictureBox = new System.Windows.Forms.PictureBox();
			// 
			// m_pictureBox
			// 
			this.m_pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("m_pictureBox.Image")));
			this.m_pictureBox.Location = new System.Drawing.Point(17, 17);
			this.m_pictureBox.Name = "m_pictureBox";
			this.m_pictureBox.Size = new System.Drawing.Size(100, 2);
			this.m_pictureBox.TabIndex = 0;
			this.m_pictureBox.TabStop = false;
			// 
			// AdvancedSplitter
			// 
			this.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.AdvancedSplitter_SplitterMoved);
			this.SizeChanged += new EventHandler(AdvancedSplitter_SizeChanged);
			this.SplitterMoving +=new SplitterEventHandler(AdvancedSplitter_SplitterMoved);
			this.Layout +=new LayoutEventHandler(AdvancedSplitter_Layout);
		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			// Painting is left entirely to the base splitter.
			base.OnPaint(e);
		}
		private void AdvancedSplitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			// Refresh repaints at once rather than waiting, so the splitter is redrawn during the
			// drag as well as after it.
			Refresh();
		}
		private void AdvancedSplitter_SizeChanged(object sender, System.EventArgs e)
		{
			Refresh();
		}
		private void AdvancedSplitter_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			Refresh();
		}
	}
}
