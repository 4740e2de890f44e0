// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
	public enum NavigatorButtonType { First, PrevPage, Prev, Next, NextPage, Last, Append, Remove, Edit, EndEdit, CancelEdit }

	/// <summary>One button of a navigator.</summary>
	public class NavigatorButton
	{
		private readonly ControlNavigator m_owner;
		private readonly NavigatorButtonType m_type;
		private bool m_enabled = true;
		private bool m_visible = true;

		public NavigatorButton(ControlNavigator owner, NavigatorButtonType type)
		{
			m_owner = owner;
			m_type = type;
		}

		public NavigatorButtonType ButtonType
		{
			get { return m_type; }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; m_owner.UpdateButtons(); }
		}

		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; m_owner.UpdateButtons(); }
		}
	}

	/// <summary>The buttons of a navigator by kind.</summary>
	public class NavigatorButtons
	{
		private readonly List<NavigatorButton> m_list = new List<NavigatorButton>();

		public NavigatorButtons(ControlNavigator owner)
		{
			foreach (NavigatorButtonType type in Enum.GetValues(typeof(NavigatorButtonType)))
				m_list.Add(new NavigatorButton(owner, type));
		}

		public IList<NavigatorButton> All { get { return m_list; } }

		public NavigatorButton this[NavigatorButtonType type] { get { return m_list[(int)type]; } }

		public NavigatorButton First { get { return this[NavigatorButtonType.First]; } }
		public NavigatorButton PrevPage { get { return this[NavigatorButtonType.PrevPage]; } }
		public NavigatorButton Prev { get { return this[NavigatorButtonType.Prev]; } }
		public NavigatorButton Next { get { return this[NavigatorButtonType.Next]; } }
		public NavigatorButton NextPage { get { return this[NavigatorButtonType.NextPage]; } }
		public NavigatorButton Last { get { return this[NavigatorButtonType.Last]; } }
		public NavigatorButton Append { get { return this[NavigatorButtonType.Append]; } }
		public NavigatorButton Remove { get { return this[NavigatorButtonType.Remove]; } }
		public NavigatorButton Edit { get { return this[NavigatorButtonType.Edit]; } }
		public NavigatorButton EndEdit { get { return this[NavigatorButtonType.EndEdit]; } }
		public NavigatorButton CancelEdit { get { return this[NavigatorButtonType.CancelEdit]; } }
	}

	public class NavigatorButtonClickEventArgs : EventArgs
	{
		private readonly NavigatorButton m_button;

		public NavigatorButtonClickEventArgs(NavigatorButton button)
		{
			m_button = button;
		}

		public NavigatorButton Button
		{
			get { return m_button; }
		}

		/// <summary>Set by a handler that did the button's work itself.</summary>
		public bool Handled { get; set; }
	}

	public delegate void NavigatorButtonClickEventHandler(object sender, NavigatorButtonClickEventArgs e);

	/// <summary>
	/// A strip of record navigation buttons with a position text. A click raises ButtonClick; when
	/// no handler marks it handled, the button's own action runs.
	/// </summary>
	public abstract class ControlNavigator : Control
	{
		private static readonly string[] s_symbols = { "|\u25C4", "\u25C4\u25C4", "\u25C4", "\u25BA", "\u25BA\u25BA", "\u25BA|", "+", "-", "\u270E", "\u2713", "x" };
		private readonly NavigatorButtons m_buttons;
		private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel();
		private readonly Label m_text = new Label();

		protected ControlNavigator()
		{
			m_buttons = new NavigatorButtons(this);
			m_panel.Dock = DockStyle.Fill;
			m_panel.WrapContents = false;
			m_text.AutoSize = true;
			m_text.TextAlign = ContentAlignment.MiddleLeft;
			m_text.Margin = new Padding(4, 4, 4, 0);
			Controls.Add(m_panel);
			Height = 22;
			UpdateButtons();
		}

		public NavigatorButtons Buttons
		{
			get { return m_buttons; }
		}

		public event NavigatorButtonClickEventHandler ButtonClick;

		/// <summary>Rebuilds the strip from the buttons' visibility and state.</summary>
		public void UpdateButtons()
		{
			if (m_buttons == null) return;
			m_panel.SuspendLayout();
			m_panel.Controls.Clear();
			foreach (NavigatorButton b in m_buttons.All)
			{
				if (!b.Visible) continue;
				NavigatorButton button = b;
				Button c = new Button();
				// Buttons here are plain WinForms buttons labelled with text symbols, and the
				// whole strip is recreated whenever any button's Enabled or Visible changes;
				// DevExpress draws its navigator buttons with images.
				c.Text = s_symbols[(int)b.ButtonType];
				c.Size = new Size(26, 20);
				c.Margin = new Padding(0, 1, 0, 1);
				c.FlatStyle = FlatStyle.Flat;
				c.Enabled = b.Enabled;
				c.Click += delegate { OnButtonClick(button); };
				m_panel.Controls.Add(c);
			}
			m_text.Text = GetText();
			m_panel.Controls.Add(m_text);
			m_panel.ResumeLayout();
		}

		protected virtual void OnButtonClick(NavigatorButton button)
		{
			NavigatorButtonClickEventArgs e = new NavigatorButtonClickEventArgs(button);
			if (ButtonClick != null) ButtonClick(this, e);
			if (!e.Handled) DoAction(button.ButtonType);
			m_text.Text = GetText();
		}

		/// <summary>Does the button's own action on the navigated control.</summary>
		protected abstract void DoAction(NavigatorButtonType type);

		/// <summary>Position text shown after the buttons.</summary>
		protected abstract string GetText();

		public void UpdateText()
		{
			m_text.Text = GetText();
		}
	}
}
