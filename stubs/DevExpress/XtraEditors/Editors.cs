// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors), written from the program's use of it.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	/// <summary>Date/time editors on a DateTimePicker; a null value shows the NullText.</summary>
	public abstract class DateTimeEditBase : HostEdit<DateTimePicker>
	{
		protected DateTimeEditBase(RepositoryItem properties) : base(properties)
		{
			Host.Format = DateTimePickerFormat.Custom;
			Host.ValueChanged += delegate { if (Host.Focused) SetValueFromInput(Host.Value); ShowValue(); };
		}

		/// <summary>The .NET pattern the picker shows a date with.</summary>
		protected abstract string Pattern { get; }

		protected abstract bool IsNull(object value);

		protected static string ExpandPattern(string format)
		{
			DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
			if (string.IsNullOrEmpty(format)) return info.ShortDatePattern;
			if (format.Length > 1) return format;
			switch (format[0])
			{
				case 'd': return info.ShortDatePattern;
				case 'D': return info.LongDatePattern;
				case 't': return info.ShortTimePattern;
				case 'T': return info.LongTimePattern;
				case 'g': return info.ShortDatePattern + " " + info.ShortTimePattern;
				case 'f': return info.LongDatePattern + " " + info.ShortTimePattern;
				case 'F': return info.FullDateTimePattern;
				default: return info.ShortDatePattern + " " + info.LongTimePattern;
			}
		}

		protected override void ShowValue()
		{
			if (IsNull(EditValue))
			{
				// Apostrophes are stripped from NullText so the whole text fits inside one quoted
				// literal of the picker's custom format, so text such as "Don't know" shows as
				// "Dont know"; DevExpress shows NullText as given.
				Host.CustomFormat = "'" + Properties.NullText.Replace("'", "") + "'";
				return;
			}
			Host.CustomFormat = Pattern;
			if (EditValue is DateTime)
			{
				DateTime value = (DateTime)EditValue;
				if (value < Host.MinDate) value = Host.MinDate;
				if (value > Host.MaxDate) value = Host.MaxDate;
				if (Host.Value != value) Host.Value = value;
			}
			else if (EditValue is TimeSpan)
				Host.Value = DateTime.Today + (TimeSpan)EditValue;
		}
	}

	public class DateEdit : DateTimeEditBase
	{
		public DateEdit() : this(new RepositoryItemDateEdit())
		{
		}

		public DateEdit(RepositoryItem properties) : base(properties)
		{
		}

		public new RepositoryItemDateEdit Properties
		{
			get { return (RepositoryItemDateEdit)base.Properties; }
		}

		/// <summary>The date, or DateTime.MinValue when empty.</summary>
		public DateTime DateTime
		{
			get { return EditValue is DateTime ? (DateTime)EditValue : DateTime.MinValue; }
			set { EditValue = value; }
		}

		protected override string Pattern
		{
			get
			{
				// The picker always shows the EditMask pattern when one is set, whether or not
				// UseMaskAsDisplayFormat is on; in DevExpress the mask applies only while editing
				// unless that flag is set, and DisplayFormat is shown otherwise.
				string format = Properties.Mask.EditMask;
				if (string.IsNullOrEmpty(format)) format = Properties.EditFormat.FormatString;
				if (string.IsNullOrEmpty(format)) format = Properties.DisplayFormat.FormatString;
				return ExpandPattern(format);
			}
		}

		protected override bool IsNull(object value)
		{
			return Properties.IsNullDate(value);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Delete empties the date, as a null date is allowed
			if (keyData == Keys.Delete || keyData == (Keys.Control | Keys.Delete))
			{
				EditValue = DBNull.Value;
				return true;
			}
			if (keyData == Keys.Enter && Properties.ValidateOnEnterKey && IsNull(EditValue))
				SetValueFromInput(Host.Value);
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}

	public class TimeEdit : DateTimeEditBase
	{
		public TimeEdit() : this(new RepositoryItemTimeEdit())
		{
		}

		public TimeEdit(RepositoryItem properties) : base(properties)
		{
			Host.ShowUpDown = true;
		}

		public new RepositoryItemTimeEdit Properties
		{
			get { return (RepositoryItemTimeEdit)base.Properties; }
		}

		protected override string Pattern
		{
			get
			{
				string format = Properties.Mask.EditMask;
				if (string.IsNullOrEmpty(format)) format = Properties.DisplayFormat.FormatString;
				return ExpandPattern(string.IsNullOrEmpty(format) ? "T" : format);
			}
		}

		protected override bool IsNull(object value)
		{
			return value == null || value is DBNull;
		}
	}

	/// <summary>A drop-down list of items; typing is allowed unless the text editor is disabled.</summary>
	public class ComboBoxEdit : HostEdit<ComboBox>
	{
		public ComboBoxEdit() : this(new RepositoryItemComboBox())
		{
		}

		public ComboBoxEdit(RepositoryItem properties) : base(properties)
		{
			Host.SelectedIndexChanged += delegate { if (Host.SelectedIndex >= 0) SetValueFromInput(ItemValue(Host.SelectedIndex)); };
			Host.TextChanged += delegate { if (Host.DropDownStyle == ComboBoxStyle.DropDown && Host.SelectedIndex < 0 && Host.Focused) SetValueFromInput(Host.Text); };
		}

		public new RepositoryItemComboBox Properties
		{
			get { return (RepositoryItemComboBox)base.Properties; }
		}

		protected virtual IList Items
		{
			get { return Properties.Items; }
		}

		protected virtual object ItemValue(int index)
		{
			return Items[index];
		}

		protected override void ApplyProperties()
		{
			Host.Items.Clear();
			foreach (object item in Items) Host.Items.Add(item);
			Host.MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
			Host.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
			base.ApplyProperties();
		}

		protected override void ShowValue()
		{
			// the items are put into the combo box once it is created
			for (int i = 0; i < Host.Items.Count; i++)
			{
				if (Equals(ItemValue(i), EditValue))
				{
					if (Host.SelectedIndex != i) Host.SelectedIndex = i;
					return;
				}
			}
			Host.SelectedIndex = -1;
			if (Host.DropDownStyle == ComboBoxStyle.DropDown) Host.Text = Properties.GetDisplayText(EditValue);
		}
	}

	/// <summary>A combo box whose items map values to descriptions.</summary>
	public class ImageComboBoxEdit : ComboBoxEdit
	{
		public ImageComboBoxEdit(RepositoryItem properties) : base(properties)
		{
		}

		public new RepositoryItemImageComboBox Properties
		{
			get { return (RepositoryItemImageComboBox)base.Properties; }
		}

		protected override IList Items
		{
			get { return Properties.Items; }
		}

		protected override object ItemValue(int index)
		{
			return Properties.Items[index].Value;
		}

		protected override void ApplyProperties()
		{
			base.ApplyProperties();
			Host.DropDownStyle = ComboBoxStyle.DropDownList;
			// A read-only item disables the inner combo box, so it greys out and cannot take
			// focus; a read-only DevExpress editor stays enabled and focusable and only refuses
			// changes.
			Host.Enabled = !Properties.ReadOnly && Properties.ShowDropDown != ShowDropDown.Never;
		}
	}

	/// <summary>Picks one object of Properties.DataSource; EditValue is the object itself.</summary>
	public class LookUpEdit : HostEdit<ComboBox>
	{
		public LookUpEdit() : this(new RepositoryItemLookUpEdit())
		{
		}

		public LookUpEdit(RepositoryItem properties) : base(properties)
		{
			Host.DropDownStyle = ComboBoxStyle.DropDownList;
			Host.FormattingEnabled = true;
			// Each list entry shows only the DisplayMember text of its object, and
			// Properties.Columns is not used; the DevExpress lookup popup lists the configured
			// columns instead.
			Host.Format += delegate(object sender, ListControlConvertEventArgs e) { e.Value = Properties.GetDisplayText(e.ListItem); };
			Host.SelectedIndexChanged += delegate { if (Host.SelectedIndex >= 0) SetValueFromInput(Host.SelectedItem); };
		}

		public new RepositoryItemLookUpEdit Properties
		{
			get { return (RepositoryItemLookUpEdit)base.Properties; }
		}

		protected override void ApplyProperties()
		{
			object value = EditValue;
			Host.Items.Clear();
			IList list = Properties.DataSource as IList;
			if (list == null && Properties.DataSource is IListSource) list = ((IListSource)Properties.DataSource).GetList();
			if (list != null)
			{
				foreach (object item in list) Host.Items.Add(item);
			}
			Host.FlatStyle = Properties.LookAndFeel.FlatStyle;
			base.ApplyProperties();
		}

		protected override void ShowValue()
		{
			int index = EditValue == null ? -1 : Host.Items.IndexOf(EditValue);
			if (Host.SelectedIndex != index) Host.SelectedIndex = index;
		}
	}

	public class SimpleButton : Button
	{
		private readonly UserLookAndFeel m_lookAndFeel = new UserLookAndFeel();

		public UserLookAndFeel LookAndFeel
		{
			get { return m_lookAndFeel; }
		}

		protected override void OnCreateControl()
		{
			FlatStyle = m_lookAndFeel.FlatStyle;
			base.OnCreateControl();
		}
	}
}
