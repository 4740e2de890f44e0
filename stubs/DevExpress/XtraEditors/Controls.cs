// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.Controls), written from the program's use of it.
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Data;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
	public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D }

	public enum ButtonPredefines { Ellipsis, Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Undo, Redo, Delete, Combo, SpinUp, SpinDown, SpinRight, SpinLeft, DropDown }

	public enum CheckStyles { Standard, Radio, UserDefined }

	public enum ShowDropDown { SingleClick, DoubleClick, Never }

	/// <summary>How a check editor shows a null value.</summary>
	public enum StyleIndeterminate { Grayed, Unchecked, Inactive }

	public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

	/// <summary>A button of a button editor; the kind picks the symbol drawn on it.</summary>
	public class EditorButton
	{
		public EditorButton() : this(ButtonPredefines.Ellipsis)
		{
		}

		public EditorButton(ButtonPredefines kind)
		{
			Kind = kind;
			Visible = true;
		}

		public ButtonPredefines Kind { get; set; }
		public bool Visible { get; set; }

		/// <summary>Text shown on the button.</summary>
		public string Symbol
		{
			// This text stands in for the glyph DevExpress paints for each kind. Kinds not listed
			// here show an ellipsis.
			get
			{
				switch (Kind)
				{
					case ButtonPredefines.Combo:
					case ButtonPredefines.DropDown:
					case ButtonPredefines.Down: return "\u25BC";
					case ButtonPredefines.Up: return "\u25B2";
					case ButtonPredefines.Plus: return "+";
					case ButtonPredefines.Minus: return "-";
					case ButtonPredefines.Close:
					case ButtonPredefines.Delete: return "x";
					default: return "...";
				}
			}
		}
	}

	public class EditorButtonCollection : List<EditorButton>
	{
	}

	public class ButtonPressedEventArgs : EventArgs
	{
		private readonly EditorButton m_button;

		public ButtonPressedEventArgs(EditorButton button)
		{
			m_button = button;
		}

		public EditorButton Button
		{
			get { return m_button; }
		}
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	/// <summary>An item of an image combo box: a value shown as an image and a description.</summary>
	public class ImageComboBoxItem
	{
		public ImageComboBoxItem(string description, object value, int imageIndex)
		{
			Description = description;
			Value = value;
			ImageIndex = imageIndex;
		}

		public string Description { get; set; }
		public object Value { get; set; }
		public int ImageIndex { get; set; }

		public override string ToString()
		{
			return Description;
		}
	}

	public class ImageComboBoxItemCollection : List<ImageComboBoxItem>
	{
		/// <summary>The item whose value equals <paramref name="value"/>, or null.</summary>
		public ImageComboBoxItem GetItem(object value)
		{
			foreach (ImageComboBoxItem item in this)
			{
				if (Equals(item.Value, value)) return item;
			}
			return null;
		}
	}

	public class ComboBoxItemCollection : List<object>
	{
		public void AddRange(ICollection items)
		{
			foreach (object item in items) Add(item);
		}
	}

	/// <summary>A column of a lookup editor's drop-down list.</summary>
	public class LookUpColumnInfo
	{
		public LookUpColumnInfo(string fieldName, string caption, int width)
			: this(fieldName, caption, width, FormatType.None, "", true, HorzAlignment.Default, ColumnSortOrder.None)
		{
		}

		public LookUpColumnInfo(string fieldName, string caption, int width, FormatType formatType, string formatString,
			bool visible, HorzAlignment alignment, ColumnSortOrder sortOrder)
		{
			FieldName = fieldName;
			Caption = caption;
			Width = width;
			FormatType = formatType;
			FormatString = formatString;
			Visible = visible;
			Alignment = alignment;
			SortOrder = sortOrder;
		}

		public string FieldName { get; set; }
		public string Caption { get; set; }
		public int Width { get; set; }
		public FormatType FormatType { get; set; }
		public string FormatString { get; set; }
		public bool Visible { get; set; }
		public HorzAlignment Alignment { get; set; }
		public ColumnSortOrder SortOrder { get; set; }
	}

	public class LookUpColumnInfoCollection : List<LookUpColumnInfo>
	{
	}
}
