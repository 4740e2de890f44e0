/*
 * Shows an animated wait panel over a container during long server operations. ShowWait adds at
 * most one instance to the parent, brings it to the front and starts a thread-pool timer ticking
 * every 75 ms; HideWait disposes that timer and removes the instance. Each tick selects the next
 * frame of the picture box image and draws it onto the paint panel through a cached Graphics,
 * which OnVisibleChanged disposes, both under a lock on the paint panel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Рисует подпрограмма, показывает программу для длительных операций с сервером
	/// </summary>
	public class WaitControl : UserControl
	{
		#region Designer Members
		private Panel panel1;
		private Label m_lblWait;
		private PictureBox m_picWait;
		private Panel m_pnlPaint;
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// Created by ShowWait; its callback runs on thread-pool threads, not the UI thread.
		/// </summary>
		private System.Threading.Timer m_timer;
		private FrameDimension m_dim;
		private int m_frmCount;
		private int m_frmIndex;

		/// <summary>
		/// Set while a tick runs, so a tick that starts before the previous one finishes returns at
		/// once.
		/// </summary>
		private bool m_lockTimer;

		/// <summary>
		/// Created lazily by drawWait and released in OnVisibleChanged.
		/// </summary>
		private Graphics m_grh;

		/// <summary>
		/// Constructor
		/// </summary>
		public WaitControl()
		{
			// An exception while building the controls is swallowed, so the Paint handler may stay
			// unhooked and Text checks the label for null.
			try
			{
				InitializeComponent();

				panel1.Paint += new PaintEventHandler(panel1_Paint);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(WaitControl));
			this.m_lblWait = new Label();
			this.m_picWait = new PictureBox();
			this.panel1 = new Panel();
			this.m_pnlPaint = new Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lblWait
			// 
			this.m_lblWait.AccessibleDescription = resources.GetString("m_lblWait.AccessibleDescription");
			this.m_lblWait.AccessibleName = resources.GetString("m_lblWait.AccessibleName");
			this.m_lblWait.Anchor = ((AnchorStyles)(resources.GetObject("m_lblWait.Anchor")));
			this.m_lblWait.AutoSize = ((bool)(resources.GetObject("m_lblWait.AutoSize")));
			this.m_lblWait.Dock = ((DockStyle)(resources.GetObject("m_lblWait.Dock")));
			this.m_lblWait.Enabled = ((bool)(resources.GetObject("m_lblWait.Enabled")));
			this.m_lblWait.Font = ((Font)(resources.GetObject("m_lblWait.Font")));
			this.m_lblWait.Image = ((Image)(resources.GetObject("m_lblWait.Image")));
			this.m_lblWait.ImageAlign = ((ContentAlignment)(resources.GetObject("m_lblWait.ImageAlign")));
			this.m_lblWait.ImageIndex = ((int)(resources.GetObject("m_lblWait.ImageIndex")));
			this.m_lblWait.ImeMode = ((ImeMode)(resources.GetObject("m_lblWait.ImeMode")));
			this.m_lblWait.Location = ((Point)(resources.GetObject("m_lblWait.Location")));
			this.m_lblWait.Name = "m_lblWait";
			this.m_lblWait.RightToLeft = ((RightToLeft)(resources.GetObject("m_lblWait.RightToLeft")));
			this.m_lblWait.Size = ((Size)(resources.GetObject("m_lblWait.Size")));
			this.m_lblWait.TabIndex = ((int)(resources.GetObject("m_lblWait.TabIndex")));
			this.m_lblWait.Text = resources.GetString("m_lblWait.Text");
			this.m_lblWait.TextAlign = ((ContentAlignment)(resources.GetObject("m_lblWait.TextAlign")));
			this.m_lblWait.Visible = ((bool)(resources.GetObject("m_lblWait.Visible")));
			// 
			// m_picWait
			// 
			this.m_picWait.AccessibleDescription = resources.GetString("m_picWait.AccessibleDescription");
			this.m_picWait.AccessibleName = resources.GetString("m_picWait.AccessibleName");
			this.m_picWait.Anchor = ((AnchorStyles)(resources.GetObject("m_picWait.Anchor")));
			this.m_picWait.BackgroundImage = ((Image)(resources.GetObject("m_picWait.BackgroundImage")));
			this.m_picWait.Dock = ((DockStyle)(resources.GetObject("m_picWait.Dock")));
			this.m_picWait.Enabled = ((bool)(resources.GetObject("m_picWait.Enabled")));
			this.m_picWait.Font = ((Font)(resources.GetObject("m_picWait.Font")));
			this.m_picWait.Image = ((Image)(resources.GetObject("m_picWait.Image")));
			this.m_picWait.ImeMode = ((ImeMode)(resources.GetObject("m_picWait.ImeMode")));
			this.m_picWait.Location = ((Point)(resources.GetObject("m_picWait.Location")));
			this.m_picWait.Name = "m_picWait";
			this.m_picWait.RightToLeft = ((RightToLeft)(resources.GetObject("m_picWait.RightToLeft")));
			this.m_picWait.Size = ((Size)(resources.GetObject("m_picWait.Size")));
			this.m_picWait.SizeMode = ((PictureBoxSizeMode)(resources.GetObject("m_picWait.SizeMode")));
			this.m_picWait.TabIndex = ((int)(resources.GetObject("m_picWait.TabIndex")));
			this.m_picWait.TabStop = false;
			this.m_picWait.Text = resources.GetString("m_picWait.Text");
			this.m_picWait.Visible = ((bool)(resources.GetObject("m_picWait.Visible")));
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = resources.GetString("panel1.AccessibleDescription");
			this.panel1.AccessibleName = resources.GetString("panel1.AccessibleName");
			this.panel1.Anchor = ((AnchorStyles)(resources.GetObject("panel1.Anchor")));
			this.panel1.AutoScroll = ((bool)(resources.GetObject("panel1.AutoScroll")));
			this.panel1.AutoScrollMargin = ((Size)(resources.GetObject("panel1.AutoScrollMargin")));
			this.panel1.AutoScrollMinSize = ((Size)(resources.GetObject("panel1.AutoScrollMinSize")));
			this.panel1.BackgroundImage = ((Image)(resources.GetObject("panel1.BackgroundImage")));
			this.panel1.Controls.Add(this.m_picWait);
			this.panel1.Controls.Add(this.m_pnlPaint);
			this.panel1.Controls.Add(this.m_lblWait);
			this.panel1.Dock = ((DockStyle)(resources.GetObject("panel1.Dock")));
			this.panel1.DockPadding.All = 1;
			this.panel1.Enabled = ((bool)(resources.GetObject("panel1.Enabled")));
			this.panel1.Font = ((Font)(resources.GetObject("panel1.Font")));
			this.panel1.ImeMode = ((ImeMode)(resources.GetObject("panel1.ImeMode")));
			this.panel1.Location = ((Point)(resources.GetObject("panel1.Location")));
			this.panel1.Name = "panel1";
			this.panel1.RightToLeft = ((RightToLeft)(resources.GetObject("panel1.RightToLeft")));
			this.panel1.Size = ((Size)(resources.GetObject("panel1.Size")));
			this.panel1.TabIndex = ((int)(resources.GetObject("panel1.TabIndex")));
			this.panel1.Text = resources.GetString("panel1.Text");
			this.panel1.Visible = ((bool)(resources.GetObject("panel1.Visible")));
			// 
			// m_pnlPaint
			// 
			this.m_pnlPaint.AccessibleDescription = resources.GetString("m_pnlPaint.AccessibleDescription");
			this.m_pnlPaint.AccessibleName = resources.GetString("m_pnlPaint.AccessibleName");
			this.m_pnlPaint.Anchor = ((AnchorStyles)(resources.GetObject("m_pnlPaint.Anchor")));
			this.m_pnlPaint.AutoScroll = ((bool)(resources.GetObject("m_pnlPaint.AutoScroll")));
			this.m_pnlPaint.AutoScrollMargin = ((Size)(resources.GetObject("m_pnlPaint.AutoScrollMargin")));
			this.m_pnlPaint.AutoScrollMinSize = ((Size)(resources.GetObject("m_pnlPaint.AutoScrollMinSize")));
			this.m_pnlPaint.BackgroundImage = ((Image)(resources.GetObject("m_pnlPaint.BackgroundImage")));
			this.m_pnlPaint.Dock = ((DockStyle)(resources.GetObject("m_pnlPaint.Dock")));
			this.m_pnlPaint.Enabled = ((bool)(resources.GetObject("m_pnlPaint.Enabled")));
			this.m_pnlPaint.Font = ((Font)(resources.GetObject("m_pnlPaint.Font")));
			this.m_pnlPaint.ImeMode = ((ImeMode)(resources.GetObject("m_pnlPaint.ImeMode")));
			this.m_pnlPaint.Location = ((Point)(resources.GetObject("m_pnlPaint.Location")));
			this.m_pnlPaint.Name = "m_pnlPaint";
			this.m_pnlPaint.RightToLeft = ((RightToLeft)(resources.GetObject("m_pnlPaint.RightToLeft")));
			this.m_pnlPaint.Size = ((Size)(resources.GetObject("m_pnlPaint.Size")));
			this.m_pnlPaint.TabIndex = ((int)(resources.GetObject("m_pnlPaint.TabIndex")));
			this.m_pnlPaint.Text = resources.GetString("m_pnlPaint.Text");
			this.m_pnlPaint.Visible = ((bool)(resources.GetObject("m_pnlPaint.Visible")));
			// 
			// WaitControl
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = SystemColors.Window;
			this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.panel1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((Point)(resources.GetObject("$this.Location")));
			this.Name = "WaitControl";
			this.RightToLeft = ((RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((Size)(resources.GetObject("$this.Size")));
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Show control on container.
		/// </summary>
		/// <param name="parent">Container</param>
		public static void ShowWait(Control parent)
		{
			ShowWait(parent, string.Empty);
		}

		/// <summary>
		/// Show control on container.
		/// </summary>
		/// <param name="parent">Container</param>
		/// <param name="text">Text message</param>
		public static void ShowWait(Control parent, string text)
		{
			// Check if has control in a parent's controls
			// And create control if it is enabled
			foreach (Control child in parent.Controls)
			{
				// One wait control per container; a second call leaves the existing one and its
				// text unchanged.
				if (child is WaitControl)
				{
					// Has another control - return
					return;
				}
			}

			// Создаем новый controls wait на указанном контейнере
			WaitControl control = new WaitControl();
			// Если текст отличается от значения по умолчанию, то выставляем
			if (text != string.Empty)
			{
				// An empty text keeps the message loaded from resources.
				control.Text = text;
			}

			// Сразу после создания контрола смещаем его в центр и добавляем в список
			parent.Controls.Add(control);
			// Приводим окно к первому плану
			control.BringToFront();
			control.Refresh();

			// Due time 0 starts the animation at once; the 75 ms period sets the frame rate.
			control.m_timer = new System.Threading.Timer(new TimerCallback(control.timer_Elapsed), null, 0, 75);
		}

		/// <summary>
		/// Hide control on container.
		/// </summary>
		/// <param name="parent">Container</param>
		public static void HideWait(Control parent)
		{
			Control child = null;

			// Ищем указанный контрол в контейнере
			foreach (Control ctrl in parent.Controls)
			{
				if (ctrl is WaitControl)
				{
					child = ctrl;
					break;
				}
			}

			// Removing control
			if (child != null)
			{
				// Stop timer
				if ((child as WaitControl).m_timer != null)
				{
					(child as WaitControl).m_timer.Dispose();
				}

				parent.Controls.Remove(child);
			}
		} 

		#region Public Properties
		/// <summary>
		/// Текст сообщения
		/// </summary>
		public override string Text
		{
			get
			{
				if (m_lblWait != null)
				{
					return m_lblWait.Text;
				}
				return string.Empty;
			}
			set
			{
				if (m_lblWait != null)
				{
					m_lblWait.Text = value;
				}
			}
		}

		#endregion

		#region Protected/Overrided Methods

		/// <summary>
		/// Событие изменения родительского контейнера управляющего элемента
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// The position is computed only here, when the control is attached; nothing in this
			// class follows later parent resizes.
			Parent_Resize(this, EventArgs.Empty);
		} 

		#endregion

		#region Control Events

		/// <summary>
		/// Обработка события изменения размеров/местопложения контейнера
		/// </summary>
		private void Parent_Resize(object sender, EventArgs e)
		{
			if (this.Parent != null)
			{
				Control parent = this.Parent;
				// Centred horizontally with the bottom edge at the parent's middle: a 400x300
				// parent and a 200x60 control give (100, 90).
				this.Location = new System.Drawing.Point(
					(parent.Width / 2) - (this.Width  / 2), 
					(parent.Height / 2) - this.Height);
			}
		}

		/// <summary>
		/// Paint себя
		/// </summary>
		private void panel1_Paint(object sender, PaintEventArgs e)
		{
			// The border uses this control's client size, so a 200x60 control gets a rectangle
			// from (0,0) to (199,59).
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
		} 

		/// <summary>
		/// Обработка срабатывания timer
		/// </summary>
		private void timer_Elapsed(object state)
		{
			if (m_lockTimer || !Visible)
			{
				return;
			}

			m_lockTimer = true;

			try
			{
				if (m_dim == null)
				{
					// Frame dimension and count are read once, from the image's first dimension,
					// on the first tick.
					m_dim = new FrameDimension(m_picWait.Image.FrameDimensionsList[0]);
					m_frmCount = m_picWait.Image.GetFrameCount(m_dim);
				}
				if (m_frmIndex >= 0)
				{
					m_picWait.Image.SelectActiveFrame(m_dim, m_frmIndex);
					this.drawWait();
				}

				// Передача управлению к следующему кадру
				m_frmIndex++;
				if (m_frmIndex >= m_frmCount)
				{
					// Restarting at -2 gives two idle ticks after the last frame: with 10 frames,
					// indices 0 to 9 are drawn, then -2 and -1 draw nothing, then 0 again, a 150
					// ms pause.
					m_frmIndex = -2;
				}
			}
			catch
			{
			}

			m_lockTimer = false;
		}

		private void drawWait()
		{
			// This panel for syncronize operation
			Panel pnlPaint = m_pnlPaint;
			// Get control lock
			bool isLocked = false;
			try
			{
				// Same lock as OnVisibleChanged, so the cached Graphics is not disposed while a
				// frame is being drawn.
				Monitor.Enter(pnlPaint, ref isLocked);

				// Call code under lock
				try
				{
					// Create graphics object
					if (m_grh == null)
					{
						m_grh = m_pnlPaint.CreateGraphics();
					}

					// Drawing our gif image
					m_grh.DrawImageUnscaled(m_picWait.Image, m_pnlPaint.ClientRectangle);
					m_grh.Flush();
				}
				catch
				{
					// Ignore graphics exceptions - we draw the wait control
					return;
				}
			}
			finally
			{
				// Release active control
				if (isLocked)
				{
					Monitor.Exit(pnlPaint);
				}
			}
		}
		#endregion

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			// Release graphics object on hide
			// This panel for syncronize operation
			Panel pnlPaint = m_pnlPaint;
			// Get control lock
			bool isLocked = false;
			try
			{
				Monitor.Enter(pnlPaint, ref isLocked);

				// Call code under lock
				try
				{
					// Destroy graphics object
					if (m_grh != null)
					{
						// The next tick after the control is shown again creates a fresh Graphics.
						m_grh.Dispose();
						m_grh = null;
					}
				}
				catch
				{
					// Ignore graphics exceptions
					return;
				}
			}
			finally
			{
				// Release active control
				if (isLocked)
				{
					Monitor.Exit(pnlPaint);
				}
			}
		}
	}
}
