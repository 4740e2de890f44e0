/*
 * Applies one shared look and behaviour to every GridView in a DevExpress grid. This covers row
 * highlighting from the application colour schema, disabled context menus, grid lines, an optional
 * group panel, the grid's own font on every appearance, and either read-only or editable mode.
 * Views of other types are left unchanged.
 */
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;

namespace Quest.LogReader.SqlServer.UI
{
    /// <summary>
    /// Abstract and made only of static members, so it serves as a holder and is never
    /// instantiated.
    /// </summary>
    public abstract class GridHelper
    {
        public static void SetDefaultGridProperties(GridControl grid)
        {
            // Default form: read-only, with the group panel hidden.
            SetDefaultGridProperties(grid, true, false);
        }

        public static void SetDefaultGridProperties(GridControl grid, bool readOnly, bool showGroup)
        {
            // Any exception is swallowed, so a failure part way leaves earlier views, and earlier
            // settings of the current view, already applied.
            try
            {
                foreach (BaseView v in grid.ViewCollection)
                {
                    if (v is GridView)
                    {
                        GridView gridView = v as GridView;

                        //скрываем индикатор фокуса
                        gridView.OptionsView.EnableAppearanceEvenRow = false;
                        gridView.OptionsView.EnableAppearanceOddRow = false;
                        // The focused cell is highlighted only in editable grids; read-only grids
                        // show just the focused row.
                        gridView.OptionsSelection.EnableAppearanceFocusedCell = !readOnly;
                        gridView.OptionsSelection.EnableAppearanceFocusedRow = true;
                        gridView.OptionsSelection.EnableAppearanceHideSelection = false;

                        //устанавливаем шрифты парами
                        gridView.Appearance.FocusedRow.BackColor = Settings.ColorSchema.GridActiveRowBackColor;
                        gridView.Appearance.FocusedRow.ForeColor = Settings.ColorSchema.GridActiveRowForeColor;

                        // Selected rows reuse the focused-row colours, so selection and focus look
                        // alike.
                        gridView.Appearance.SelectedRow.BackColor = Settings.ColorSchema.GridActiveRowBackColor;
                        gridView.Appearance.SelectedRow.ForeColor = Settings.ColorSchema.GridActiveRowForeColor;

                        gridView.Appearance.GroupPanel.BackColor = Settings.ColorSchema.TitleInactiveBackColor;
                        gridView.Appearance.GroupPanel.BackColor2 = Settings.ColorSchema.TitleInactiveBackColor2;
                        gridView.Appearance.GroupPanel.GradientMode = Settings.ColorSchema.TitleInactiveGradientMode;

                        gridView.OptionsMenu.EnableColumnMenu = false;
                        gridView.OptionsMenu.EnableFooterMenu = false;
                        gridView.OptionsMenu.EnableGroupPanelMenu = false;

                        gridView.OptionsView.ShowGroupPanel = showGroup;
                        gridView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.True;
                        gridView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.True;

                        // делаем грид читающим/редактирующим
                        if (readOnly) //нет редактирования
                        {
                            gridView.OptionsBehavior.Editable = false;
                            gridView.FocusRectStyle=DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
                            // Only columns present at this call are marked read-only; columns
                            // added later keep their own setting.
                            foreach (GridColumn column in gridView.Columns)
                            {
                                column.OptionsColumn.ReadOnly = true;
                            }
                        }
                        else // редактирование
                        {
                            // This branch does not clear column ReadOnly flags, so a grid first
                            // set read-only stays locked column by column.
                            gridView.OptionsBehavior.Editable = true;
                            gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
                        }

                        // стандартный тип шрифта
                        foreach (AppearanceObject appearance in gridView.Appearance)
                        {
                            // Every appearance of the view, not just the rows, takes the grid
                            // control's font.
                            appearance.Font = grid.Font;
                        }
                    }
                }
            }
            catch {}
        }
    }
}
