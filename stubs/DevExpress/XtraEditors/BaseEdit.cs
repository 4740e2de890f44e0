// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from the program's use of it.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	/// <summary>
	/// An editor control: it hosts a WinForms control that shows and edits EditValue, following the
	/// settings in Properties. The EditValueChanged event belongs to the settings, so a grid's
	/// in-place editors report through the column's repository item.
	/// </summary>
	public abstract class BaseEdit : Control
	{
		private readonly RepositoryItem m_properties;
		private object m_editValue;
		private bool m_updating;

		protected BaseEdit(RepositoryItem properties)
		{
			m_properties = properties;
			m_properties.PropertiesChanged += delegate { ApplyProperties(); };
			SetStyle(ControlStyles.Selectable, false);
			BackColor = SystemColors.Window;
		}

		public RepositoryItem Properties
		{
			get { return m_properties; }
		}

		public virtual object EditValue
		{
			get { return m_editValue; }
			set
			{
				// The setter stores the value and raises only EditValueChanged; DevExpress first
				// raises EditValueChanging, whose handlers can cancel the change, and this stub
				// has no such step.
				if (Equals(m_editValue, value)) return;
				m_editValue = value;
				if (!m_updating) ShowValue();
				m_properties.RaiseEditValueChanged(this);
			}
		}

		/// <summary>Sets the value an editor starts with, without reporting a change.</summary>
		internal void SetInitialValue(object value)
		{
			m_editValue = value;
			ShowValue();
		}

		public event EventHandler EditValueChanged
		{
			add { m_properties.EditValueChanged += value; }
			remove { m_properties.EditValueChanged -= value; }
		}

		/// <summary>Takes a value entered in the hosted control without redrawing it.</summary>
		protected void SetValueFromInput(object value)
		{
			m_updating = true;
			try { EditValue = value; }
			finally { m_updating = false; }
		}

		/// <summary>Shows EditValue in the hosted control.</summary>
		protected abstract void ShowValue();

		/// <summary>Puts Properties into force on the hosted controls.</summary>
		protected virtual void ApplyProperties()
		{
			AppearanceObject a = m_properties.Appearance;
			if (a.Options.UseBackColor) BackColor = a.BackColor;
			if (a.Options.UseForeColor) ForeColor = a.ForeColor;
			if (a.Options.UseFont) Font = a.Font;
			foreach (Control c in Controls)
			{
				c.BackColor = BackColor;
				c.ForeColor = ForeColor;
			}
			ShowValue();
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			ApplyProperties();
		}

		protected static BorderStyle ToBorderStyle(BorderStyles style)
		{
			switch (style)
			{
				case BorderStyles.NoBorder: return BorderStyle.None;
				case BorderStyles.Style3D: return BorderStyle.Fixed3D;
				default: return BorderStyle.FixedSingle;
			}
		}

		protected static HorizontalAlignment ToTextAlign(AppearanceObject a)
		{
			if (!a.Options.UseTextOptions) return HorizontalAlignment.Left;
			switch (a.TextOptions.HAlignment)
			{
				case HorzAlignment.Center: return HorizontalAlignment.Center;
				case HorzAlignment.Far: return HorizontalAlignment.Right;
				default: return HorizontalAlignment.Left;
			}
		}
	}

	/// <summary>A single-line text editor.</summary>
	public class TextEdit : BaseEdit
	{
		private readonly TextBox m_box = new TextBox();

		public TextEdit() : this(new RepositoryItemTextEdit())
		{
		}

		public TextEdit(RepositoryItem properties) : base(properties)
		{
			m_box.Dock = DockStyle.Fill;
			m_box.TextChanged += delegate { OnTextInput(m_box.Text); };
			Controls.Add(m_box);
			Size = new Size(100, m_box.PreferredHeight);
		}

		public new RepositoryItemTextEdit Properties
		{
			get { return (RepositoryItemTextEdit)base.Properties; }
		}

		protected TextBox TextBox
		{
			get { return m_box; }
		}

		public override string Text
		{
			get { return m_box.Text; }
			set { m_box.Text = value; SetValueFromInput(value); }
		}

		protected virtual void OnTextInput(string text)
		{
			if (text != base.Properties.GetDisplayText(EditValue)) SetValueFromInput(text);
		}

		protected override void ShowValue()
		{
			string text = base.Properties.GetDisplayText(EditValue);
			if (m_box.Text != text) m_box.Text = text;
		}

		protected override void ApplyProperties()
		{
			base.ApplyProperties();
			m_box.ReadOnly = base.Properties.ReadOnly;
			m_box.BorderStyle = ToBorderStyle(base.Properties.BorderStyle);
			m_box.TextAlign = ToTextAlign(base.Properties.Appearance);
			m_box.Font = Font;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			m_box.Focus();
		}
	}

	/// <summary>A text editor with buttons at its right side.</summary>
	public class ButtonEdit : TextEdit
	{
		private readonly FlowLayoutPanel m_buttonPanel = new FlowLayoutPanel();

		public ButtonEdit() : this(new RepositoryItemButtonEdit())
		{
		}

		public ButtonEdit(RepositoryItem properties) : base(properties)
		{
			m_buttonPanel.Dock = DockStyle.Right;
			m_buttonPanel.AutoSize = true;
			m_buttonPanel.WrapContents = false;
			m_buttonPanel.Margin = Padding.Empty;
			Controls.Add(m_buttonPanel);
		}

		public new RepositoryItemButtonEdit Properties
		{
			get { return (RepositoryItemButtonEdit)base.Properties; }
		}

		public event ButtonPressedEventHandler ButtonClick
		{
			add { Properties.ButtonClick += value; }
			remove { Properties.ButtonClick -= value; }
		}

		/// <summary>Raises ButtonClick for <paramref name="button"/>, as a click on it or Ctrl+Enter (first button) does.</summary>
		public void PerformClick(EditorButton button)
		{
			Properties.RaiseButtonClick(this, button);
		}

		protected override void ApplyProperties()
		{
			base.ApplyProperties();
			TextBox.Visible = Properties.TextEditStyle != TextEditStyles.HideTextEditor;
			if (Properties.TextEditStyle == TextEditStyles.DisableTextEditor) TextBox.ReadOnly = true;
			m_buttonPanel.Controls.Clear();
			foreach (EditorButton b in Properties.Buttons)
			{
				if (!b.Visible) continue;
				EditorButton button = b;
				Button c = new Button();
				c.Text = b.Symbol;
				c.Margin = Padding.Empty;
				c.Size = new Size(Math.Max(18, Height), Math.Max(18, Height));
				c.FlatStyle = FlatStyle.System;
				c.Click += delegate { PerformClick(button); };
				m_buttonPanel.Controls.Add(c);
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.Enter) && Properties.Buttons.Count > 0)
			{
				PerformClick(Properties.Buttons[0]);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}

	/// <summary>Editors whose hosted control is a WinForms control other than a text box.</summary>
	public abstract class HostEdit<T> : BaseEdit where T : Control, new()
	{
		private readonly T m_host = new T();

		protected HostEdit(RepositoryItem properties) : base(properties)
		{
			m_host.Dock = DockStyle.Fill;
			Controls.Add(m_host);
			Size = new Size(100, m_host.PreferredSize.Height);
		}

		protected T Host
		{
			get { return m_host; }
		}

		protected override void ApplyProperties()
		{
			base.ApplyProperties();
			// A read-only setting disables the hosted control here, so it greys out and cannot
			// take the focus; in DevExpress a read-only editor stays enabled and focusable and
			// only refuses edits.
			m_host.Enabled = !Properties.ReadOnly;
			m_host.Font = Font;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			m_host.Focus();
		}
	}
}
