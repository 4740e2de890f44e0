/*
 * Replaces a standard button's painting with a gradient fill, a one-pixel outline and centered
 * text in one of three looks. Mouse and focus events move ButtonState between Normal, Focused and
 * Push. The setter of ButtonState invalidates, so every change repaints through OnPaint, which
 * picks the matching draw method. The isFocused flag tracks whether the pointer is over the button
 * and decides which state a release returns to, while keyboard focus shares the Focused look.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Text;

namespace Quest.LogReader.SqlServer.UI.Components
{
	public class AdvancedButton : System.Windows.Forms.Button
	{
		/// <summary>
		/// Enum Representing the current State of our Button
		/// </summary>
		private enum ButtonStates
		{
			Normal,
			Push,
			Focused
		}

        private System.ComponentModel.Container components;
		/// <summary>
		/// Gradient pairs per state: normal runs between two pale blues, while push and focused use
		/// equal top and bottom colors, giving a flat fill.
		/// </summary>
		private Color m_normalTop = Color.FromArgb(248, 251, 255);
		private Color m_normalDown = Color.FromArgb(241, 248, 255);

		private Color m_pushTop = Color.FromArgb(137, 182, 224);
		private Color m_pushDown = Color.FromArgb(137, 182, 224);
		private Color m_focusedTop = Color.FromArgb(255, 255, 255);
		private Color m_focusedDown = Color.FromArgb(255, 255, 255);
		private Color m_normalBorder = Color.FromArgb(180, 212, 248);
		private Color m_pushBorder =  Color.FromArgb(69, 116, 159);
		private Color m_focusedBorder = Color.FromArgb(62, 132, 235);

		private ButtonStates m_buttonState;
		private LinearGradientBrush m_bgBrush;

        /// <summary>
        /// Black text for normal and focused, white for the darker push fill.
        /// </summary>
        private Color m_fontNormal = System.Drawing.Color.Black;
        private Color m_fontPush =  System.Drawing.Color.White;

        /// <summary>
        /// Created in OnTextChanged with the hotkey prefix shown, so an ampersand in Text
        /// underlines the next character.
        /// </summary>
        private System.Drawing.StringFormat sf;
		/// <summary>
		/// True while the pointer is inside the button; keyboard focus does not set it.
		/// </summary>
		private bool isFocused;

		public AdvancedButton()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Double buffering avoids flicker from the repaint on each state change.
			SetStyle(ControlStyles.DoubleBuffer,true);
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

        protected override void OnTextChanged(EventArgs e)
        {
            if (sf != null)
                sf.Dispose();

            sf = new StringFormat();
            sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
            base.OnTextChanged(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Repaints after resizing because the outline and the centered text depend on Width
            // and Height.
            Invalidate();
            base.OnSizeChanged(e);
        }

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Pressing always shows the push look, whatever the prior state.
			ButtonState  = ButtonStates.Push;
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Releasing over the button returns to Focused; releasing outside it returns to
			// Normal.
			if (isFocused)
				ButtonState = ButtonStates.Focused;
			else
				ButtonState = ButtonStates.Normal;
			base.OnMouseUp (e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			isFocused = true;
			// Entering only lifts Normal to Focused, so a press dragged out and back keeps the
			// push look.
			if (ButtonState == ButtonStates.Normal)
				ButtonState = ButtonStates.Focused;
			base.OnMouseEnter (e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			isFocused = false;
			// Leaving clears Focused but leaves Push until the mouse is released.
			if (ButtonState == ButtonStates.Focused)
				ButtonState = ButtonStates.Normal;
			base.OnMouseLeave (e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Keyboard focus uses the same Focused look and likewise leaves Push alone.
			if (ButtonState == ButtonStates.Normal)
				ButtonState = ButtonStates.Focused;
			base.OnGotFocus (e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			if (ButtonState == ButtonStates.Focused)
				ButtonState = ButtonStates.Normal;
			base.OnLostFocus (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Base painting is not called, so all visuals come from these methods.
			switch(ButtonState)
			{
				case ButtonStates.Normal:
					drawNormalButtonState(e);
					break;
				case ButtonStates.Push:
					drawPushButtonState(e);
					break;
				case ButtonStates.Focused:
					drawFocusedButtonState(e);
					break;
			}
		}

		private ButtonStates ButtonState
		{
			get
			{
				return m_buttonState;
			}
			set
			{
				m_buttonState = value;
				Invalidate();
			}
		}


		private void drawNormalButtonState(PaintEventArgs e)
		{
            // The gradient spans only the clip rectangle, so a partial repaint gets a gradient
            // fitted to that region rather than to the whole button.
            m_bgBrush = new LinearGradientBrush(e.ClipRectangle, m_normalTop, m_normalDown, LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(m_bgBrush,e.ClipRectangle);
			

			
			Point[] buttonBorder = new Point[9];
			 
			// Five corner points, the last repeating the first, close the outline; with Width 75
			// and Height 23 they are (0,0), (74,0), (74,22) and (0,22).
			buttonBorder[0] = new Point(0, 0);
			buttonBorder[1] = new Point(Width - 1, 0);
			buttonBorder[2] = new Point(Width - 1, Height - 1); 
			buttonBorder[3] = new Point(0, Height - 1);
			buttonBorder[4] = new Point(0, 0);
			e.Graphics.FillClosedCurve(m_bgBrush, buttonBorder);

			e.Graphics.DrawLines(new Pen(m_normalBorder), buttonBorder);
			drawText(e, m_fontNormal);
		}

		private void drawFocusedButtonState(PaintEventArgs e)
		{
			m_bgBrush = new LinearGradientBrush(e.ClipRectangle,m_focusedTop,m_focusedDown, LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(m_bgBrush,e.ClipRectangle);
			
			Point[] buttonBorder = new Point[9];
			 
			buttonBorder[0] = new Point(0, 0);
			buttonBorder[1] = new Point(Width - 1, 0);
			buttonBorder[2] = new Point(Width - 1, Height - 1); 
			buttonBorder[3] = new Point(0, Height - 1);
			buttonBorder[4] = new Point(0, 0);
			e.Graphics.FillClosedCurve(m_bgBrush, buttonBorder);

			e.Graphics.DrawLines(new Pen(m_focusedBorder), buttonBorder);
			drawText (e, m_fontNormal);
		}

		private void drawPushButtonState(PaintEventArgs e)
		{
			m_bgBrush = new LinearGradientBrush(e.ClipRectangle,m_pushTop,m_pushDown, LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(m_bgBrush,e.ClipRectangle);
			
			Point[] buttonBorder = new Point[9];
			 
			buttonBorder[0] = new Point(0, 0);
			buttonBorder[1] = new Point(Width - 1, 0);
			buttonBorder[2] = new Point(Width - 1, Height - 1); 
			buttonBorder[3] = new Point(0, Height - 1);
			buttonBorder[4] = new Point(0, 0);
			e.Graphics.FillClosedCurve(m_bgBrush, buttonBorder);

			e.Graphics.DrawLines(new Pen(m_pushBorder), buttonBorder);
            drawText (e, m_fontPush);
		}

		private void drawText (PaintEventArgs e, Color textColor)
		{
            if ((this.Text != null) && (this.Text != string.Empty))
            {
                float w, h;
                SizeF stringSize = new SizeF();
                // Ampersands are removed before measuring because the hotkey marker is not drawn
                // and would widen the result.
                stringSize = e.Graphics.MeasureString(Text.Replace("&", ""), this.Font);
                w = stringSize.Width;
                h = e.Graphics.MeasureString(Text.Replace("&", ""), this.Font).Height; // The height should be the same regardless of underlined character


                // Centers the text: with Width 75 and a measured width of 35, x is (75 - 35) / 2 =
                // 20.
                e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(textColor), 
                    new PointF((float)(Width - w) / 2, (float)(Height - h) / 2), sf);
            }
		}

	}
}
