// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.Repository), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Text;

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>
	/// Settings of an editor. An editor control keeps its own; a grid column shares one among all
	/// its cells and creates an in-place editor from it when a cell is edited.
	/// </summary>
	public class RepositoryItem : Component, ISupportInitialize
	{
		private readonly AppearanceObject m_appearance = new AppearanceObject();
		private readonly AppearanceObject m_appearanceDisabled = new AppearanceObject();
		private readonly AppearanceObject m_appearanceFocused = new AppearanceObject();
		private readonly FormatInfo m_displayFormat = new FormatInfo();
		private readonly FormatInfo m_editFormat = new FormatInfo();
		private readonly UserLookAndFeel m_lookAndFeel = new UserLookAndFeel();
		private bool m_readOnly;
		private BorderStyles m_borderStyle = BorderStyles.Default;
		private int m_initCount;

		public RepositoryItem()
		{
			AllowFocused = true;
			NullText = "";
		}

		public string Name { get; set; }
		public bool AllowFocused { get; set; }
		public string NullText { get; set; }

		public bool ReadOnly
		{
			get { return m_readOnly; }
			set { m_readOnly = value; OnPropertiesChanged(); }
		}

		public BorderStyles BorderStyle
		{
			get { return m_borderStyle; }
			set { m_borderStyle = value; OnPropertiesChanged(); }
		}

		public AppearanceObject Appearance { get { return m_appearance; } }
		public AppearanceObject AppearanceDisabled { get { return m_appearanceDisabled; } }
		public AppearanceObject AppearanceFocused { get { return m_appearanceFocused; } }
		public FormatInfo DisplayFormat { get { return m_displayFormat; } }
		public FormatInfo EditFormat { get { return m_editFormat; } }
		public UserLookAndFeel LookAndFeel { get { return m_lookAndFeel; } }

		/// <summary>Raised with the editor as sender when an editor using these settings changes its value.</summary>
		public event EventHandler EditValueChanged;

		/// <summary>Raised when settings change, so editors using them can update.</summary>
		public event EventHandler PropertiesChanged;

		public void BeginInit()
		{
			m_initCount++;
		}

		public void EndInit()
		{
			if (m_initCount > 0) m_initCount--;
			OnPropertiesChanged();
		}

		protected void OnPropertiesChanged()
		{
			if (m_initCount == 0 && PropertiesChanged != null) PropertiesChanged(this, EventArgs.Empty);
		}

		public void RaiseEditValueChanged(BaseEdit editor)
		{
			if (EditValueChanged != null) EditValueChanged(editor, EventArgs.Empty);
		}

		/// <summary>Text shown for <paramref name="value"/> when it is not being edited.</summary>
		public virtual string GetDisplayText(object value)
		{
			if (value == null || value is DBNull) return NullText;
			return m_displayFormat.GetDisplayText(value);
		}

		/// <summary>A new editor control for these settings, or null where cells are changed without one.</summary>
		public virtual BaseEdit CreateEditor()
		{
			return new TextEdit(this);
		}
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		private readonly MaskProperties m_mask = new MaskProperties();

		public MaskProperties Mask { get { return m_mask; } }
	}

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		private readonly EditorButtonCollection m_buttons = new EditorButtonCollection();
		private TextEditStyles m_textEditStyle = TextEditStyles.Standard;

		public EditorButtonCollection Buttons { get { return m_buttons; } }
		public BorderStyles ButtonsStyle { get; set; }

		public TextEditStyles TextEditStyle
		{
			get { return m_textEditStyle; }
			set { m_textEditStyle = value; OnPropertiesChanged(); }
		}

		public event ButtonPressedEventHandler ButtonClick;

		public void RaiseButtonClick(BaseEdit editor, EditorButton button)
		{
			if (ButtonClick != null) ButtonClick(editor, new ButtonPressedEventArgs(button));
		}

		public override BaseEdit CreateEditor()
		{
			return new ButtonEdit(this);
		}
	}

	public class RepositoryItemComboBox : RepositoryItemButtonEdit
	{
		private readonly ComboBoxItemCollection m_items = new ComboBoxItemCollection();
		private readonly AppearanceObject m_appearanceDropDown = new AppearanceObject();

		public RepositoryItemComboBox()
		{
			DropDownRows = 7;
		}

		public ComboBoxItemCollection Items { get { return m_items; } }
		public AppearanceObject AppearanceDropDown { get { return m_appearanceDropDown; } }
		public int DropDownRows { get; set; }

		public override BaseEdit CreateEditor()
		{
			return new ComboBoxEdit(this);
		}
	}

	public class RepositoryItemImageComboBox : RepositoryItemComboBox
	{
		private readonly ImageComboBoxItemCollection m_items = new ImageComboBoxItemCollection();

		public new ImageComboBoxItemCollection Items { get { return m_items; } }
		public ImageList SmallImages { get; set; }
		public HorzAlignment GlyphAlignment { get; set; }
		public ShowDropDown ShowDropDown { get; set; }

		public override string GetDisplayText(object value)
		{
			ImageComboBoxItem item = m_items.GetItem(value);
			return item != null ? item.Description : base.GetDisplayText(value);
		}

		/// <summary>The image shown for <paramref name="value"/>, or null.</summary>
		public Image GetImage(object value)
		{
			ImageComboBoxItem item = m_items.GetItem(value);
			if (item == null || SmallImages == null || item.ImageIndex < 0 || item.ImageIndex >= SmallImages.Images.Count) return null;
			return SmallImages.Images[item.ImageIndex];
		}

		public override BaseEdit CreateEditor()
		{
			return new ImageComboBoxEdit(this);
		}
	}

	public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
	{
		public RepositoryItemTimeEdit()
		{
			DisplayFormat.FormatType = FormatType.DateTime;
			DisplayFormat.FormatString = "T";
		}

		public override BaseEdit CreateEditor()
		{
			return new TimeEdit(this);
		}
	}

	public class RepositoryItemDateEdit : RepositoryItemButtonEdit
	{
		private readonly RepositoryItemTimeEdit m_vistaTimeProperties = new RepositoryItemTimeEdit();
		private readonly AppearanceObject m_appearanceDropDownHeader = new AppearanceObject();

		public RepositoryItemDateEdit()
		{
			DisplayFormat.FormatType = FormatType.DateTime;
			DisplayFormat.FormatString = "d";
			NullDate = DateTime.MinValue;
		}

		/// <summary>The date shown as empty.</summary>
		public object NullDate { get; set; }
		public bool ValidateOnEnterKey { get; set; }
		public RepositoryItemTimeEdit VistaTimeProperties { get { return m_vistaTimeProperties; } }
		public AppearanceObject AppearanceDropDownHeader { get { return m_appearanceDropDownHeader; } }

		public bool IsNullDate(object value)
		{
			return value == null || value is DBNull || (NullDate != null && NullDate.Equals(value));
		}

		public override string GetDisplayText(object value)
		{
			return IsNullDate(value) ? NullText : base.GetDisplayText(value);
		}

		public override BaseEdit CreateEditor()
		{
			return new DateEdit(this);
		}
	}

	public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
	{
		private readonly LookUpColumnInfoCollection m_columns = new LookUpColumnInfoCollection();
		private object m_dataSource;

		public object DataSource
		{
			get { return m_dataSource; }
			set { m_dataSource = value; OnPropertiesChanged(); }
		}

		public string DisplayMember { get; set; }
		public LookUpColumnInfoCollection Columns { get { return m_columns; } }
		public bool ShowLines { get; set; }

		public override string GetDisplayText(object value)
		{
			if (value == null || value is DBNull) return NullText;
			if (string.IsNullOrEmpty(DisplayMember)) return value.ToString();
			PropertyDescriptor pd = TypeDescriptor.GetProperties(value).Find(DisplayMember, true);
			return pd == null ? value.ToString() : Convert.ToString(pd.GetValue(value));
		}

		public override BaseEdit CreateEditor()
		{
			return new LookUpEdit(this);
		}
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		public CheckStyles CheckStyle { get; set; }
		public StyleIndeterminate NullStyle { get; set; }
		public Image PictureChecked { get; set; }
		public Image PictureUnchecked { get; set; }
		public Image PictureGrayed { get; set; }

		/// <summary>A check cell is toggled by a click, with no editor.</summary>
		public override BaseEdit CreateEditor()
		{
			// This stub gives no editor for a check item, unlike DevExpress, where the check item
			// creates a CheckEdit.
			return null;
		}

		public override string GetDisplayText(object value)
		{
			return "";
		}
	}

	/// <summary>Repository items owned by a control.</summary>
	public class RepositoryItemCollection : List<RepositoryItem>
	{
	}
}
