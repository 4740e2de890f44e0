/*
 * A wizard step that shows one grid row for each non-computed column of the table chosen earlier
 * in the wizard. In each row the user picks a condition and, where one is needed, a value. When
 * the user moves forward, the rows become three filter strings, one each for inserted, updated and
 * deleted rows. These are stored in a new TableFilter together with a date range and a checkbox
 * flag. The grid is bound to m_columns, and the grid event handlers choose and paint each cell's
 * editor from the column type and current condition. The filter builders read the same list back
 * through getFilterPart, getColumnName and getValueConst.
 */
namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using Quest.DatabaseReader.SqlServer.PL;
    using Quest.LogReader.SqlServer.PL;
    using ColumnInfo = Quest.LogReader.SqlServer.PL.ColumnInfo;
    using Quest.Windows.UI.Wizard;
    using Quest.Windows.UI;
    using Quest.Windows.UI.Wizard.Controls;

    public class ConditionStep : BaseStep
    {
        /// <summary>
        /// Table whose columns fill the grid. OnSelected compares its ID with the wizard filter's
        /// table so that the rows, and any conditions already entered, are rebuilt only when the
        /// table has changed.
        /// </summary>
        private ObjectInfo m_table;
        private IContainer components;
        private RepositoryItemButtonEdit m_edtNull;
        private Panel m_pnlSimple;
        private GridControl m_grid;
        private GridView m_view;
        private GridColumn m_colName;
        private GridColumn m_colCondition;
        private RepositoryItemComboBox m_edtCondition;
        private GridColumn m_colValue;
        private RepositoryItemComboBox m_edtConditionString;
        private ImageList m_imagesIndicator;
        private RepositoryItemDateEdit m_edtDate;
        private RepositoryItemComboBox m_edtBool;
        private RepositoryItemComboBox m_edtConditionBool;
        private Panel m_pnlPeriod;
        private Label m_lblDateBeg;
        private DateEdit m_boxDateEnd;
        private Label m_lblDateEnd;
        private DateEdit m_boxDateBeg;
        private Panel m_pnlBottom;
        private CheckBox m_chkShowUnreconstruable;
        private RepositoryItemTimeEdit m_edtTime;
        /// <summary>
        /// Grid data source, in the table's column order. The grid edits these objects directly,
        /// and the filter builders later read the same objects, so no copy exists between what is
        /// shown and what is used.
        /// </summary>
        private List<ColumnDescr> m_columns = new List<ColumnDescr>();

        public ConditionStep()
        {
            this.InitializeComponent();

            GridHelper.SetDefaultGridProperties(m_grid, false, false);

            // Bool conditions
            m_edtBool.Items.Clear();
            // The items are boxed bools, so a chosen value's ToString() is "True" or "False",
            // which bool.Parse in getValueConst accepts.
            m_edtBool.Items.AddRange(new object[] { true, false });

            // Build condition stuff
            m_edtCondition.Items.Clear();
            // InitializeComponent fills these combos with resource strings, so they are cleared
            // and refilled with ConditionInfo objects. The edit value then casts directly to
            // ConditionInfo in m_edtCondition_EditValueChanged, and ConditionInfo.Equals lets a
            // row's own instance match its list entry.
            m_edtCondition.Items.AddRange(new object[]
            {
                new ConditionInfo(ConditionValues.AnyValue),
                new ConditionInfo(ConditionValues.Equal),
                new ConditionInfo(ConditionValues.NotEqual),
                new ConditionInfo(ConditionValues.Less),
                new ConditionInfo(ConditionValues.LessEqual),
                new ConditionInfo(ConditionValues.More),
                new ConditionInfo(ConditionValues.MoreEqual),
                new ConditionInfo(ConditionValues.IsNull),
                new ConditionInfo(ConditionValues.IsNotNull),
                new ConditionInfo(ConditionValues.IsChanged),
                new ConditionInfo(ConditionValues.IsNotChanged)
            });
            // Character columns add Like, NotLike, IsEmpty and IsNotEmpty to the numeric and date
            // list.
            m_edtConditionString.Items.Clear();
            m_edtConditionString.Items.AddRange(new object[]
            {
                new ConditionInfo(ConditionValues.AnyValue),
                new ConditionInfo(ConditionValues.Like),
                new ConditionInfo(ConditionValues.NotLike),
                new ConditionInfo(ConditionValues.Equal),
                new ConditionInfo(ConditionValues.NotEqual),
                new ConditionInfo(ConditionValues.Less),
                new ConditionInfo(ConditionValues.LessEqual),
                new ConditionInfo(ConditionValues.More),
                new ConditionInfo(ConditionValues.MoreEqual),
                new ConditionInfo(ConditionValues.IsEmpty),
                new ConditionInfo(ConditionValues.IsNotEmpty),
                new ConditionInfo(ConditionValues.IsNull),
                new ConditionInfo(ConditionValues.IsNotNull),
                new ConditionInfo(ConditionValues.IsChanged),
                new ConditionInfo(ConditionValues.IsNotChanged)
            });
            // Bit columns offer only equality, null and change tests, since ordering does not
            // apply to true and false.
            m_edtConditionBool.Items.Clear();
            m_edtConditionBool.Items.AddRange(new object[]
            {
                new ConditionInfo(ConditionValues.AnyValue),
                new ConditionInfo(ConditionValues.Equal), 
                new ConditionInfo(ConditionValues.NotEqual),
                new ConditionInfo(ConditionValues.IsNull),
                new ConditionInfo(ConditionValues.IsNotNull),
                new ConditionInfo(ConditionValues.IsChanged),
                new ConditionInfo(ConditionValues.IsNotChanged)
            });
            // A cleared date box reports DateTime.MinValue. OnDeselecting reads that value as "no
            // bound" on either end.
            m_boxDateBeg.Properties.NullDate = DateTime.MinValue;
            m_boxDateEnd.Properties.NullDate = DateTime.MinValue;
        }

        /// <summary>
        /// Only a forward move can rebuild the rows. Going back and returning keeps the conditions
        /// already entered. Focusing the first value cell happens on every entry.
        /// </summary>
        public override void OnSelected(WizardControlEventArgs e)
        {
            base.OnSelected(e);
            if (e.Direction == WizardDirection.Forward)
            {
                // Get current table description
                if (m_table == null || m_table.ID != Wizard.Properties.Filter.Table.ID)
                {
                    m_table = Wizard.Properties.Filter.Table;

                    m_columns.Clear();
                    // Computed columns are skipped, so they never appear in the grid or the
                    // filter.
                    foreach (var column in m_table.Columns)
                    {
                        if (column.IsComputed)
                            continue;

                        // Key columns of a supported type start with Equal, so the user is asked for
                        // a value. Other columns start with AnyValue, which adds no filter.
                        m_columns.Add(new ColumnDescr(column, column.KeyId > 0 && typeSupported(new ColumnDescr(column, ConditionValues.AnyValue)) ? ConditionValues.Equal : ConditionValues.AnyValue));
                        m_grid.DataSource = m_columns;
                        m_grid.RefreshDataSource();
                    }
                }
            }
            // Puts the caret in the first row's value cell so the user can type a key value at
            // once. The check avoids focusing a row in an empty grid.
            if (m_view.RowCount > 0)
            {
                m_view.FocusedColumn = m_colValue;
                m_view.FocusedRowHandle = 0;
            }
        }

        /// <summary>
        /// Validation and filter building run only on a forward move. Going back leaves
        /// Wizard.Properties.Filter as it was.
        /// </summary>
        public override void OnDeselecting(WizardControlEventArgs e)
        {
            base.OnDeselecting(e);
            if (e.Direction == WizardDirection.Forward)
            {
                // Check all column values
                foreach (var column in m_columns)
                {
                    // Only conditions that take an operand are checked. The first bad row shows an
                    // error, cancels the move and stops, so later rows are not checked.
                    if (column.Condition.IsValueNeed)
                    {
                        // A value made only of whitespace counts as not set, as well as null.
                        if (column.Value == null || column.Value.ToString().Trim() == string.Empty)
                        {
                            MessageBoxAdv.ShowError(this, Settings.GetString("Error_FilterValueNotSet", column.ColumnName, ConditionInfo.ValueName(ConditionValues.AnyValue)));
                            e.Cancel = true;
                            return;
                        }
                        else
                        {
                            try
                            {
                                // Called only to test that the value converts for the column type.
                                // The result is discarded, and any parse or overflow exception
                                // lands in the catch below.
                                getValueConst(column);
                            }
                            catch
                            {
                                MessageBoxAdv.ShowError(this, Settings.GetString("Error_FilterValueParseError", column.ColumnName));
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                }

                // A new TableFilter replaces the previous one. The date and flag settings below
                // are applied to that new object, so they must come after this line.
                Wizard.Properties.Filter = new TableFilter(m_table, getFilterInsert(), getFilterUpdate(), getFilterDelete());
                // MinValue marks an empty box, so DateBeg stays open at MinValue. An empty end box
                // becomes DateTime.MaxValue so that the range has no upper limit.
                if (m_boxDateBeg.DateTime == DateTime.MinValue)
                {
                    Wizard.Properties.Filter.DateBeg = DateTime.MinValue;
                }
                else
                {
                    Wizard.Properties.Filter.DateBeg = m_boxDateBeg.DateTime;
                }
                if (m_boxDateEnd.DateTime == DateTime.MinValue)
                {
                    Wizard.Properties.Filter.DateEnd = DateTime.MaxValue;
                }
                else
                {
                    Wizard.Properties.Filter.DateEnd = m_boxDateEnd.DateTime;
                }
                Wizard.Properties.Filter.ShowUnreconstruable = m_chkShowUnreconstruable.Checked;
            }
        }

        /// <summary>
        /// Builds the test for one column against one row image, where partName is "old" or "new"
        /// and the field is written as [part.name]. Returns an empty string for AnyValue, IsChanged
        /// and IsNotChanged, which callers take as "no restriction here". Positive tests require
        /// the field to be not null, while NotEqual and NotLike also accept null.
        /// </summary>
        private string getFilterPart(ColumnDescr column, string partName)
        {
            string res = string.Empty;
            string name = getColumnName(column);
            switch (column.Condition.Value)
            {
                // Example: an Int column named Id with value "5" and partName "new" gives
                // "([new.Id] is not null and [new.Id] = 5)".
                case ConditionValues.Equal:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] = {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.NotEqual:
                    res = string.Format("([{0}.{1}] is null or [{0}.{1}] <> {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.Less:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] < {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.LessEqual:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] <= {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.More:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] > {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.MoreEqual:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] >= {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.Like:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] like {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.NotLike:
                    res = string.Format("([{0}.{1}] is null or [{0}.{1}] not like {2})",
                                partName, name, getValueConst(column));
                    break;
                case ConditionValues.IsNull:
                    res = string.Format("([{0}.{1}] is null)",
                                partName, name);
                    break;
                case ConditionValues.IsNotNull:
                    res = string.Format("([{0}.{1}] is not null)",
                                partName, name);
                    break;
                case ConditionValues.IsEmpty:
                    // IsEmpty treats null and the empty string alike. IsNotEmpty rejects both.
                    res = string.Format("([{0}.{1}] is null or [{0}.{1}] = '')",
                                partName, name);
                    break;
                case ConditionValues.IsNotEmpty:
                    res = string.Format("([{0}.{1}] is not null and [{0}.{1}] <> '')",
                                partName, name);
                    break;
            }
            return res;
        }

        /// <summary>
        /// Inserted rows have only a new image, so every part tests "new". Non-empty parts are
        /// joined with " and ". With all columns on AnyValue the result is an empty string.
        /// </summary>
        private string getFilterInsert()
        {
            StringBuilder res = new StringBuilder();
            string part;
            foreach (var column in m_columns)
            {
                part = getFilterPart(column, "new");
                if (part != string.Empty)
                {
                    if (res.Length > 0)
                    {
                        res.Append(" and ");
                    }
                    res.Append(part);
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// An updated row has both images. Change tests compare old and new directly. IsChanged is
        /// true when exactly one side is null, or both are not null and differ. IsNotChanged is
        /// true when both are null or both are equal.
        /// </summary>
        private string getFilterUpdate()
        {
            StringBuilder res = new StringBuilder();
            string part, partOld, partNew;
            foreach (var column in m_columns)
            {
                part = string.Empty;
                switch (column.Condition.Value)
                {
                    case ConditionValues.IsChanged:
                        part = string.Format("(([old.{0}] is NULL and [new.{0}] is not NULL) or ([old.{0}] is not NULL and [new.{0}] is NULL) or ([old.{0}] is not NULL and [new.{0}] is not NULL and [old.{0}] <> [new.{0}]))",
                                    getColumnName(column));
                        break;
                    case ConditionValues.IsNotChanged:
                        part = string.Format("(([old.{0}] is NULL and [new.{0}] is NULL) or ([old.{0}] is not NULL and [new.{0}] is not NULL and [old.{0}] = [new.{0}]))",
                                    getColumnName(column));
                        break;
                    default:
                        // Any other condition passes if either the old or the new image satisfies
                        // it. For example, Equal 5 gives "(old-test or new-test)". Both parts come
                        // from the same condition, so they are empty or non-empty together.
                        partOld = getFilterPart(column, "old");
                        partNew = getFilterPart(column, "new");
                        if (partOld != string.Empty && partNew != string.Empty)
                        {
                            part = string.Format("({0} or {1})", partOld, partNew);
                        }
                        break;
                }
                if (part != string.Empty)
                {
                    if (res.Length > 0)
                    {
                        res.Append(" and ");
                    }
                    res.Append(part);
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Deleted rows have only an old image, so every part tests "old". Parts are joined with "
        /// and " just as for inserts.
        /// </summary>
        private string getFilterDelete()
        {
            StringBuilder res = new StringBuilder();
            string part;
            foreach (var column in m_columns)
            {
                part = getFilterPart(column, "old");
                if (part != string.Empty)
                {
                    if (res.Length > 0)
                    {
                        res.Append(" and ");
                    }
                    res.Append(part);
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Escapes each ']' as "\]" so that a name like "a]b" becomes "a\]b" and does not end the
        /// bracketed field reference early.
        /// </summary>
        private string getColumnName(ColumnDescr column)
        {
            return column.Column.Name.Replace("]", "\\]");
        }

        /// <summary>
        /// Turns the row's value into literal text for its column type. It throws on an empty
        /// value, and parse failures (FormatException, OverflowException) propagate, which the
        /// check in OnDeselecting relies on.
        /// </summary>
        private string getValueConst(ColumnDescr column)
        {
            string val = (column.Value ?? string.Empty).ToString();
            if (val == string.Empty)
            {
                throw new Exception(Settings.GetString("Error_FilterValueNotSet", column.ColumnName, ConditionInfo.ValueName(ConditionValues.AnyValue)));
            }
            switch (column.Column.Xtype)
            {
                case ColumnType.Bigint:
                    {
                        // Integer types are parsed to their own range and printed again. For
                        // example, "007" becomes "7", and a Tinyint value of "300" overflows byte
                        // and throws.
                        long l = long.Parse(val);
                        return l.ToString();
                    }
                case ColumnType.Int:
                    {
                        return int.Parse(val).ToString();
                    }
                case ColumnType.Smallint:
                    {
                        return short.Parse(val).ToString();
                    }
                case ColumnType.Tinyint:
                    {
                        return byte.Parse(val).ToString();
                    }
                case ColumnType.Bit:
                    {
                        return bool.Parse(val).ToString();
                    }

                case ColumnType.Smalldatetime:
                case ColumnType.Datetime:
                    {
                        // Dates are wrapped in '#'. Datetime and Date use the current culture's
                        // "G" form, while Datetime2 and Datetimeoffset use the round-trip "O" form
                        // and keep fractional seconds and offset.
                        return "#" + DateTime.Parse(val).ToString("G") + "#";
                    }
                case ColumnType.Time:
                    {
                        // Time becomes the tick count of the time of day. For example, "01:00:00"
                        // gives 36000000000.
                        DateTime dt = DateTime.Parse(val);
                        return dt.TimeOfDay.Ticks.ToString();
                    }
                case ColumnType.Date:
                    {
                        return "#" + DateTime.Parse(val).ToString("G") + "#";
                    }
                case ColumnType.Datetime2:
                    {
                        return "#" + DateTime.Parse(val).ToString("O") + "#";
                    }
                case ColumnType.Datetimeoffset:
                    {
                        return "#" + DateTimeOffset.Parse(val).ToString("O") + "#";
                    }

                case ColumnType.Smallmoney:
                case ColumnType.Decimal:
                case ColumnType.Money:
                case ColumnType.Float:
                case ColumnType.Real:
                    {
                        // Float and Real are parsed as decimal too. The current culture's decimal
                        // separator is then swapped for '.', so "1,5" in a comma culture becomes
                        // "1.5".
                        return decimal.Parse(val).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
                    }

                case ColumnType.Varchar:
                case ColumnType.Char:
                case ColumnType.Nvarchar:
                case ColumnType.Nchar:
                        // Single quotes are doubled and the whole value is quoted. For example,
                        // O'Hara becomes 'O''Hara'.
                        return "'" + val.Replace("'", "''") + "'";
            }
            return val;
        }

        /// <summary>
        /// Lists the types that get a condition editor. Other types get read-only grey cells and
        /// keep AnyValue, so they add nothing to the filter. OnSelected also uses this check to
        /// decide whether a key column starts at Equal.
        /// </summary>
        private bool typeSupported(ColumnDescr column)
        {
            switch (column.Column.Xtype)
            {
                case ColumnType.Bigint:
                case ColumnType.Int:
                case ColumnType.Smallint:
                case ColumnType.Tinyint:
                case ColumnType.Bit:
                case ColumnType.Varchar:
                case ColumnType.Char:
                case ColumnType.Nvarchar:
                case ColumnType.Nchar:
                case ColumnType.Date:
                case ColumnType.Time:
                case ColumnType.Datetime:
                case ColumnType.Smalldatetime:
                case ColumnType.Datetime2:
                case ColumnType.Datetimeoffset: 
                case ColumnType.Smallmoney:
                case ColumnType.Decimal:
                case ColumnType.Money:
                case ColumnType.Float:
                case ColumnType.Real:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Paints the name column itself: the column name on the left and the type name
        /// right-aligned. The type name is drawn only if both fit with a 4-pixel gap. With a
        /// 100-pixel text area, a 60-pixel name and a 30-pixel type give 94 and both are drawn; a
        /// 40-pixel type gives 104 and the type is left out.
        /// </summary>
        private void m_view_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            if (e.Column == m_colName)
            {
                ColumnDescr column = (ColumnDescr)m_view.GetRow(e.RowHandle);
                Rectangle rect = e.Bounds;
                // The focused cell's background is grown by one pixel on each side so that the
                // fill covers where the focus frame is drawn below.
                if (e.Column == m_view.FocusedColumn && e.RowHandle == m_view.FocusedRowHandle)
                {
                    rect.X -= 1;
                    rect.Y -= 1;
                    rect.Width += 2;
                    rect.Height += 2;
                }
                e.Graphics.FillRectangle(e.Appearance.GetBackBrush(e.Cache), rect);

                Rectangle textRect = e.Bounds;
                textRect.X += 2;
                textRect.Width -= 4;

                Size sName = e.Graphics.MeasureString(column.Column.Name, e.Appearance.Font).ToSize();
                Size sType = e.Graphics.MeasureString(column.Column.TypeName, e.Appearance.Font).ToSize();
                e.Appearance.DrawString(e.Cache, column.Column.Name, textRect);

                if ((sName.Width + 4 + sType.Width) < textRect.Width)
                {
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Far;
                    e.Appearance.DrawString(e.Cache, column.Column.TypeName, textRect, format);
                }

                if (e.Column == m_view.FocusedColumn && e.RowHandle == m_view.FocusedRowHandle)
                {
                    ControlPaint.DrawFocusRectangle(e.Graphics, rect);
                }
                // Setting Handled stops the grid drawing its own text over this cell.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Draws the plain indicator with no image, then centres image 1 of m_imagesIndicator on
        /// rows whose column has KeyId above 0. For example, a 20-pixel-wide cell with a 16-pixel
        /// image places it 2 pixels in. Rows with no ColumnDescr fall back to the grid's own
        /// drawing.
        /// </summary>
        private void m_gridView_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
        {
            ColumnDescr column = (ColumnDescr)m_view.GetRow(e.RowHandle);
            if (column != null)
            {
                e.Info.State = ObjectState.Normal;
                e.Info.ImageIndex = -1;
                e.Painter.DrawObject(e.Info);

                if (column.Column.KeyId > 0)
                {
                    Image img = m_imagesIndicator.Images[1];
                    Rectangle rect = e.Bounds;
                    rect.X = rect.X + (e.Bounds.Width - img.Width) / 2;
                    rect.Width = img.Width;
                    rect.Y = rect.Y + (e.Bounds.Height - img.Height) / 2;
                    rect.Height = img.Height;
                    e.Graphics.DrawImage(img, rect);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Chooses each cell's editor from the row. Condition cells get the list that matches the
        /// column type. Value cells get a date, time or bool editor, or no specific editor (null)
        /// for the remaining types. Cells of unsupported types, and value cells whose condition
        /// takes no operand, get the read-only m_edtNull.
        /// </summary>
        private void m_view_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            ColumnDescr column = (ColumnDescr)m_view.GetRow(e.RowHandle);
            if (e.Column == m_colCondition)
            {
                if (!typeSupported(column))
                {
                    e.RepositoryItem = m_edtNull;
                }
                else
                {
                    switch (column.Column.Xtype)
                    {
                        case ColumnType.Char:
                        case ColumnType.Varchar:
                        case ColumnType.Nchar:
                        case ColumnType.Nvarchar:
                            e.RepositoryItem = m_edtConditionString;
                            break;
                        case ColumnType.Bit:
                            e.RepositoryItem = m_edtConditionBool;
                            break;
                        default:
                            e.RepositoryItem = m_edtCondition;
                            break;
                    }
                }
            }
            else if (e.Column == m_colValue)
            {
                if (!typeSupported(column) || !column.Condition.IsValueNeed)
                {
                    e.RepositoryItem = m_edtNull;
                }
                else
                {
                    switch (column.Column.Xtype)
                    {
                        case ColumnType.Datetime:
                        case ColumnType.Smalldatetime:
                        case ColumnType.Datetime2:
                        case ColumnType.Datetimeoffset:
                        case ColumnType.Date:
                            e.RepositoryItem = m_edtDate;
                            break;
                        case ColumnType.Time:
                            e.RepositoryItem = m_edtTime;
                            break;
                        case ColumnType.Bit:
                            e.RepositoryItem = m_edtBool;
                            break;
                        default:
                            e.RepositoryItem = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Greys the same cells that CustomRowCellEdit gives m_edtNull, so they look disabled even
        /// when no editor is open.
        /// </summary>
        private void m_view_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            ColumnDescr column = (ColumnDescr)m_view.GetRow(e.RowHandle);
            if (e.Column == m_colValue)
            {
                if (!typeSupported(column) || !column.Condition.IsValueNeed)
                {
                    e.Appearance.BackColor = m_edtNull.Appearance.BackColor;
                }
            }
            if (e.Column == m_colCondition && !typeSupported(column))
            {
                e.Appearance.BackColor = m_edtNull.Appearance.BackColor;
            }
        }

        /// <summary>
        /// Shared by all three condition combos. It writes the chosen ConditionInfo into the
        /// focused row as soon as the selection changes, not when the editor closes.
        /// UpdateCurrentRow then lets the value cell switch its editor and colour. Any exception is
        /// caught and ignored, which leaves the row unchanged.
        /// </summary>
        private void m_edtCondition_EditValueChanged(object sender, EventArgs e)
        {
            try
            {
                ColumnDescr column = (ColumnDescr)m_view.GetRow(m_view.FocusedRowHandle);
                column.Condition = (ConditionInfo)m_view.ActiveEditor.EditValue;
                m_view.UpdateCurrentRow();
            }
            catch
            {
            }
        }


        #region Internal classes

        /// <summary>
        /// One grid row. The grid binds to it through the ColumnName, Condition and Value property
        /// names. Value starts null and holds whatever the value cell's editor stores;
        /// getValueConst only uses its ToString() text.
        /// </summary>
        private class ColumnDescr
        {
            private ColumnInfo m_column;
            private ConditionInfo m_condition;
            private object m_value = null;

            public ColumnDescr(ColumnInfo column, ConditionValues conditionValue)
            {
                m_column = column;
                m_condition = new ConditionInfo(conditionValue);
            }
            public ColumnInfo Column
            {
                get { return m_column; }
            }
            public string ColumnName
            {
                get { return m_column.Name; }
            }
            public string TypeName
            {
                get { return m_column.TypeName; }
            }
            public ConditionInfo Condition
            {
                get { return m_condition; }
                set { m_condition = value; }
            }
            public object Value
            {
                get { return m_value; }
                set { m_value = value; }
            }
        }

        /// <summary>
        /// Choices shown in the condition combos. Only the comparisons, Like and NotLike take an
        /// operand.
        /// </summary>
        private enum ConditionValues
        {
            AnyValue, Equal, NotEqual, Less, LessEqual, More, MoreEqual, Like, NotLike, IsNull, IsNotNull, IsEmpty, IsNotEmpty, IsChanged, IsNotChanged
        }
        /// <summary>
        /// Wraps a ConditionValues for the combos. ToString supplies the displayed label, and
        /// equality is by the wrapped value.
        /// </summary>
        private class ConditionInfo
        {
            private ConditionValues m_value;
            public ConditionInfo(ConditionValues value)
            {
                m_value = value;
            }
            public ConditionValues Value
            {
                get { return m_value; }
            }
            /// <summary>
            /// Labels shown in the combos. The default branch prints the enum name for any value
            /// that has no case of its own.
            /// </summary>
            public static string ValueName(ConditionValues value)
            {
                switch (value)
                {
                    case ConditionValues.AnyValue:
                        return "any value";
                    case ConditionValues.Equal:
                        return "=";
                    case ConditionValues.NotEqual:
                        return "<>";
                    case ConditionValues.Less:
                        return "<";
                    case ConditionValues.LessEqual:
                        return "<=";
                    case ConditionValues.More:
                        return ">";
                    case ConditionValues.MoreEqual:
                        return ">=";
                    case ConditionValues.Like:
                        return "like";
                    case ConditionValues.NotLike:
                        return "not like";
                    case ConditionValues.IsNull:
                        return "is null";
                    case ConditionValues.IsNotNull:
                        return "not null";
                    case ConditionValues.IsEmpty:
                        return "is empty";
                    case ConditionValues.IsNotEmpty:
                        return "not empty";
                    case ConditionValues.IsChanged:
                        return "is changed";
                    case ConditionValues.IsNotChanged:
                        return "not changed";
                    default:
                        return value.ToString();
                }
            }
            public override string ToString()
            {
                return ValueName(m_value);
            }
            /// <summary>
            /// True only for Equal, NotEqual, Less, LessEqual, More, MoreEqual, Like and NotLike.
            /// It decides whether a value cell is editable and whether OnDeselecting demands a
            /// value.
            /// </summary>
            public bool IsValueNeed
            {
                get
                {
                    switch (m_value)
                    {
                        case ConditionValues.AnyValue:
                        case ConditionValues.IsNull:
                        case ConditionValues.IsNotNull:
                        case ConditionValues.IsEmpty:
                        case ConditionValues.IsNotEmpty:
                        case ConditionValues.IsChanged:
                        case ConditionValues.IsNotChanged:
                            return false;
                    }
                    return true;
                }
            }
            /// <summary>
            /// Value equality lets the combo find the list item that matches a row's Condition,
            /// which is a separate instance created in ColumnDescr. GetHashCode below uses the same
            /// value.
            /// </summary>
            public override bool Equals(object obj)
            {
                return
                    obj is ConditionInfo &&
                    m_value == (obj as ConditionInfo).m_value;
            }
            public override int GetHashCode()
            {
                return m_value.GetHashCode();
            }
        }

        #endregion


        #region Component initialization
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConditionStep));
            DevExpress.XtraGrid.GridLevelNode gridLevelNode1 = new DevExpress.XtraGrid.GridLevelNode();
            this.m_edtNull = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.m_pnlSimple = new System.Windows.Forms.Panel();
            this.m_grid = new DevExpress.XtraGrid.GridControl();
            this.m_view = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.m_colName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colCondition = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_edtCondition = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.m_colValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_edtConditionString = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.m_edtDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.m_edtBool = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.m_edtConditionBool = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.m_edtTime = new DevExpress.XtraEditors.Repository.RepositoryItemTimeEdit();
            this.m_imagesIndicator = new System.Windows.Forms.ImageList(this.components);
            this.m_pnlPeriod = new System.Windows.Forms.Panel();
            this.m_boxDateEnd = new DevExpress.XtraEditors.DateEdit();
            this.m_lblDateEnd = new System.Windows.Forms.Label();
            this.m_boxDateBeg = new DevExpress.XtraEditors.DateEdit();
            this.m_lblDateBeg = new System.Windows.Forms.Label();
            this.m_pnlBottom = new System.Windows.Forms.Panel();
            this.m_chkShowUnreconstruable = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtNull)).BeginInit();
            this.m_pnlSimple.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_view)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtCondition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtConditionString)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtBool)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtConditionBool)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtTime)).BeginInit();
            this.m_pnlPeriod.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateEnd.Properties.VistaTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateBeg.Properties.VistaTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateBeg.Properties)).BeginInit();
            this.m_pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_edtNull
            // 
            this.m_edtNull.AllowFocused = false;
            this.m_edtNull.Appearance.BackColor = System.Drawing.Color.LightGray;
            this.m_edtNull.Appearance.Options.UseBackColor = true;
            this.m_edtNull.AppearanceDisabled.BackColor = System.Drawing.Color.LightGray;
            this.m_edtNull.AppearanceDisabled.Options.UseBackColor = true;
            this.m_edtNull.AppearanceFocused.BackColor = System.Drawing.Color.LightGray;
            this.m_edtNull.AppearanceFocused.Options.UseBackColor = true;
            resources.ApplyResources(this.m_edtNull, "m_edtNull");
            this.m_edtNull.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.m_edtNull.EditFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.m_edtNull.Name = "m_edtNull";
            this.m_edtNull.ReadOnly = true;
            this.m_edtNull.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // m_pnlSimple
            // 
            this.m_pnlSimple.Controls.Add(this.m_grid);
            resources.ApplyResources(this.m_pnlSimple, "m_pnlSimple");
            this.m_pnlSimple.Name = "m_pnlSimple";
            // 
            // m_grid
            // 
            resources.ApplyResources(this.m_grid, "m_grid");
            gridLevelNode1.RelationName = "Level1";
            this.m_grid.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
            gridLevelNode1});
            this.m_grid.MainView = this.m_view;
            this.m_grid.Name = "m_grid";
            this.m_grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_edtCondition,
            this.m_edtConditionString,
            this.m_edtNull,
            this.m_edtDate,
            this.m_edtBool,
            this.m_edtConditionBool,
            this.m_edtTime});
            this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_view});
            // 
            // m_view
            // 
            this.m_view.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colName,
            this.m_colCondition,
            this.m_colValue});
            this.m_view.GridControl = this.m_grid;
            this.m_view.Name = "m_view";
            this.m_view.OptionsView.ShowGroupPanel = false;
            this.m_view.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(this.m_gridView_CustomDrawRowIndicator);
            this.m_view.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.m_view_CustomRowCellEdit);
            this.m_view.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_view_CustomDrawCell);
            this.m_view.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.m_view_RowCellStyle);
            // 
            // m_colName
            // 
            resources.ApplyResources(this.m_colName, "m_colName");
            this.m_colName.FieldName = "ColumnName";
            this.m_colName.Name = "m_colName";
            this.m_colName.OptionsColumn.AllowEdit = false;
            this.m_colName.OptionsColumn.ReadOnly = true;
            this.m_colName.OptionsFilter.AllowAutoFilter = false;
            this.m_colName.OptionsFilter.AllowFilter = false;
            // 
            // m_colCondition
            // 
            this.m_colCondition.AppearanceCell.Options.UseTextOptions = true;
            this.m_colCondition.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.m_colCondition.AppearanceHeader.Options.UseTextOptions = true;
            this.m_colCondition.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            resources.ApplyResources(this.m_colCondition, "m_colCondition");
            this.m_colCondition.ColumnEdit = this.m_edtCondition;
            this.m_colCondition.FieldName = "Condition";
            this.m_colCondition.Name = "m_colCondition";
            this.m_colCondition.OptionsColumn.FixedWidth = true;
            this.m_colCondition.OptionsFilter.AllowAutoFilter = false;
            this.m_colCondition.OptionsFilter.AllowFilter = false;
            // 
            // m_edtCondition
            // 
            this.m_edtCondition.Appearance.Options.UseTextOptions = true;
            this.m_edtCondition.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.m_edtCondition.AppearanceDropDown.Options.UseTextOptions = true;
            this.m_edtCondition.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            resources.ApplyResources(this.m_edtCondition, "m_edtCondition");
            this.m_edtCondition.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtCondition.Buttons"))))});
            this.m_edtCondition.DropDownRows = 20;
            this.m_edtCondition.Items.AddRange(new object[] {
            resources.GetString("m_edtCondition.Items"),
            resources.GetString("m_edtCondition.Items1"),
            resources.GetString("m_edtCondition.Items2"),
            resources.GetString("m_edtCondition.Items3"),
            resources.GetString("m_edtCondition.Items4"),
            resources.GetString("m_edtCondition.Items5"),
            resources.GetString("m_edtCondition.Items6")});
            this.m_edtCondition.Name = "m_edtCondition";
            this.m_edtCondition.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.m_edtCondition.EditValueChanged += new System.EventHandler(this.m_edtCondition_EditValueChanged);
            // 
            // m_colValue
            // 
            resources.ApplyResources(this.m_colValue, "m_colValue");
            this.m_colValue.FieldName = "Value";
            this.m_colValue.Name = "m_colValue";
            this.m_colValue.OptionsFilter.AllowAutoFilter = false;
            this.m_colValue.OptionsFilter.AllowFilter = false;
            // 
            // m_edtConditionString
            // 
            this.m_edtConditionString.Appearance.Options.UseTextOptions = true;
            this.m_edtConditionString.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.m_edtConditionString.AppearanceDropDown.Options.UseTextOptions = true;
            this.m_edtConditionString.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            resources.ApplyResources(this.m_edtConditionString, "m_edtConditionString");
            this.m_edtConditionString.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtConditionString.Buttons"))))});
            this.m_edtConditionString.DropDownRows = 20;
            this.m_edtConditionString.Items.AddRange(new object[] {
            resources.GetString("m_edtConditionString.Items"),
            resources.GetString("m_edtConditionString.Items1"),
            resources.GetString("m_edtConditionString.Items2"),
            resources.GetString("m_edtConditionString.Items3"),
            resources.GetString("m_edtConditionString.Items4"),
            resources.GetString("m_edtConditionString.Items5"),
            resources.GetString("m_edtConditionString.Items6"),
            resources.GetString("m_edtConditionString.Items7"),
            resources.GetString("m_edtConditionString.Items8")});
            this.m_edtConditionString.Name = "m_edtConditionString";
            this.m_edtConditionString.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.m_edtConditionString.EditValueChanged += new System.EventHandler(this.m_edtCondition_EditValueChanged);
            // 
            // m_edtDate
            // 
            resources.ApplyResources(this.m_edtDate, "m_edtDate");
            this.m_edtDate.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtDate.Buttons")))),
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtDate.Buttons1"))))});
            this.m_edtDate.DisplayFormat.FormatString = "G";
            this.m_edtDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_edtDate.EditFormat.FormatString = "G";
            this.m_edtDate.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_edtDate.Mask.EditMask = resources.GetString("m_edtDate.Mask.EditMask");
            this.m_edtDate.Name = "m_edtDate";
            this.m_edtDate.VistaTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            // 
            // m_edtBool
            // 
            resources.ApplyResources(this.m_edtBool, "m_edtBool");
            this.m_edtBool.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtBool.Buttons"))))});
            this.m_edtBool.Name = "m_edtBool";
            this.m_edtBool.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // m_edtConditionBool
            // 
            this.m_edtConditionBool.Appearance.Options.UseTextOptions = true;
            this.m_edtConditionBool.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.m_edtConditionBool.AppearanceDropDown.Options.UseTextOptions = true;
            this.m_edtConditionBool.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            resources.ApplyResources(this.m_edtConditionBool, "m_edtConditionBool");
            this.m_edtConditionBool.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtConditionBool.Buttons"))))});
            this.m_edtConditionBool.Name = "m_edtConditionBool";
            this.m_edtConditionBool.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.m_edtConditionBool.EditValueChanged += new System.EventHandler(this.m_edtCondition_EditValueChanged);
            // 
            // m_edtTime
            // 
            resources.ApplyResources(this.m_edtTime, "m_edtTime");
            this.m_edtTime.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.m_edtTime.DisplayFormat.FormatString = "HH:mm:ss.fff";
            this.m_edtTime.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_edtTime.EditFormat.FormatString = "HH:mm:ss.fff";
            this.m_edtTime.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_edtTime.Mask.EditMask = resources.GetString("m_edtTime.Mask.EditMask");
            this.m_edtTime.Mask.UseMaskAsDisplayFormat = ((bool)(resources.GetObject("m_edtTime.Mask.UseMaskAsDisplayFormat")));
            this.m_edtTime.Name = "m_edtTime";
            // 
            // m_imagesIndicator
            // 
            this.m_imagesIndicator.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesIndicator.ImageStream")));
            this.m_imagesIndicator.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesIndicator.Images.SetKeyName(0, "");
            this.m_imagesIndicator.Images.SetKeyName(1, "ClusterKey.bmp");
            // 
            // m_pnlPeriod
            // 
            this.m_pnlPeriod.Controls.Add(this.m_boxDateEnd);
            this.m_pnlPeriod.Controls.Add(this.m_lblDateEnd);
            this.m_pnlPeriod.Controls.Add(this.m_boxDateBeg);
            this.m_pnlPeriod.Controls.Add(this.m_lblDateBeg);
            resources.ApplyResources(this.m_pnlPeriod, "m_pnlPeriod");
            this.m_pnlPeriod.Name = "m_pnlPeriod";
            // 
            // m_boxDateEnd
            // 
            this.m_boxDateEnd.EditValue = null;
            resources.ApplyResources(this.m_boxDateEnd, "m_boxDateEnd");
            this.m_boxDateEnd.Name = "m_boxDateEnd";
            this.m_boxDateEnd.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_boxDateEnd.Properties.Buttons"))))});
            this.m_boxDateEnd.Properties.DisplayFormat.FormatString = "G";
            this.m_boxDateEnd.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_boxDateEnd.Properties.EditFormat.FormatString = "G";
            this.m_boxDateEnd.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_boxDateEnd.Properties.Mask.EditMask = resources.GetString("m_boxDateEnd.Properties.Mask.EditMask");
            this.m_boxDateEnd.Properties.NullText = resources.GetString("m_boxDateEnd.Properties.NullText");
            this.m_boxDateEnd.Properties.VistaTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            // 
            // m_lblDateEnd
            // 
            resources.ApplyResources(this.m_lblDateEnd, "m_lblDateEnd");
            this.m_lblDateEnd.Name = "m_lblDateEnd";
            // 
            // m_boxDateBeg
            // 
            this.m_boxDateBeg.EditValue = null;
            resources.ApplyResources(this.m_boxDateBeg, "m_boxDateBeg");
            this.m_boxDateBeg.Name = "m_boxDateBeg";
            this.m_boxDateBeg.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_boxDateBeg.Properties.Buttons"))))});
            this.m_boxDateBeg.Properties.DisplayFormat.FormatString = "G";
            this.m_boxDateBeg.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_boxDateBeg.Properties.EditFormat.FormatString = "G";
            this.m_boxDateBeg.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.m_boxDateBeg.Properties.Mask.EditMask = resources.GetString("m_boxDateBeg.Properties.Mask.EditMask");
            this.m_boxDateBeg.Properties.NullText = resources.GetString("m_boxDateBeg.Properties.NullText");
            this.m_boxDateBeg.Properties.VistaTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            // 
            // m_lblDateBeg
            // 
            resources.ApplyResources(this.m_lblDateBeg, "m_lblDateBeg");
            this.m_lblDateBeg.Name = "m_lblDateBeg";
            // 
            // m_pnlBottom
            // 
            this.m_pnlBottom.Controls.Add(this.m_chkShowUnreconstruable);
            resources.ApplyResources(this.m_pnlBottom, "m_pnlBottom");
            this.m_pnlBottom.Name = "m_pnlBottom";
            // 
            // m_chkShowUnreconstruable
            // 
            resources.ApplyResources(this.m_chkShowUnreconstruable, "m_chkShowUnreconstruable");
            this.m_chkShowUnreconstruable.Checked = true;
            this.m_chkShowUnreconstruable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_chkShowUnreconstruable.Name = "m_chkShowUnreconstruable";
            this.m_chkShowUnreconstruable.UseVisualStyleBackColor = true;
            // 
            // ConditionStep
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BannerCaption = "Filter Conditions";
            this.BannerText = "Set conditions to filtering data.";
            this.Caption = "Filter Conditions";
            this.Controls.Add(this.m_pnlSimple);
            this.Controls.Add(this.m_pnlBottom);
            this.Controls.Add(this.m_pnlPeriod);
            this.Name = "ConditionStep";
            this.StepName = "Condition";
            ((System.ComponentModel.ISupportInitialize)(this.m_edtNull)).EndInit();
            this.m_pnlSimple.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_view)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtCondition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtConditionString)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtBool)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtConditionBool)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtTime)).EndInit();
            this.m_pnlPeriod.ResumeLayout(false);
            this.m_pnlPeriod.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateEnd.Properties.VistaTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateBeg.Properties.VistaTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxDateBeg.Properties)).EndInit();
            this.m_pnlBottom.ResumeLayout(false);
            this.m_pnlBottom.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
