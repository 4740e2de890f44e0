using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Body of a progress dialog: step image, step message, a progress bar and a cancel button.
	/// The bar counts steps when IsDetermined is set and runs as a marquee otherwise. The cancel
	/// button closes the hosting form, which decides whether the operation is cancelled.
	/// </summary>
	public class ProgressControl : UserControl
	{
		/// <summary>
		/// Progress bar with the Properties/Position shape the dialogs use.
		/// </summary>
		public class StepProgressBar : ProgressBar
		{
			public StepProgressBar Properties
			{
				get { return this; }
			}

			public int Position
			{
				get { return Value; }
				set { Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
			}
		}

		public Label label_message;
		public PictureBox pictureBox_logo;
		public Button btn_cancel;
		private StepProgressBar m_progress;
		private bool m_isDetermined = true;

		public ProgressControl()
		{
			pictureBox_logo = new PictureBox();
			label_message = new Label();
			m_progress = new StepProgressBar();
			btn_cancel = new Button();
			SuspendLayout();

			pictureBox_logo.Location = new Point(4, 4);
			pictureBox_logo.Size = new Size(32, 32);
			pictureBox_logo.SizeMode = PictureBoxSizeMode.CenterImage;
			pictureBox_logo.Name = "pictureBox_logo";

			label_message.Location = new Point(42, 4);
			label_message.Size = new Size(300, 32);
			label_message.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			label_message.AutoEllipsis = true;
			label_message.Name = "label_message";

			m_progress.Location = new Point(4, 42);
			m_progress.Size = new Size(338, 18);
			m_progress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_progress.Name = "m_progress";

			btn_cancel.Text = Settings.GetString("btnCancel");
			btn_cancel.Size = new Size(75, 23);
			btn_cancel.Location = new Point(267, 68);
			btn_cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btn_cancel.Name = "btn_cancel";
			btn_cancel.Click += new EventHandler(btn_cancel_Click);

			Controls.Add(pictureBox_logo);
			Controls.Add(label_message);
			Controls.Add(m_progress);
			Controls.Add(btn_cancel);
			Size = new Size(346, 96);
			ResumeLayout(false);
		}

		/// <summary>
		/// True when the number of steps is known and the bar shows them.
		/// </summary>
		public bool IsDetermined
		{
			get { return m_isDetermined; }
			set
			{
				m_isDetermined = value;
				m_progress.Style = value ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
			}
		}

		public StepProgressBar ProgressDeterm
		{
			get { return m_progress; }
		}

		private void btn_cancel_Click(object sender, EventArgs e)
		{
			Form form = FindForm();
			if (form != null)
				form.Close();
		}
	}
}
