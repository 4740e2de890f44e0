// Stand-in for the DevExpress library (namespaces DevExpress.XtraGrid.Registrator, .Scrolling and .Repository),
// written from the program's use of it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Registrator
{
	/// <summary>The views registered with a GridControl.</summary>
	public class BaseViewCollection : List<BaseView>
	{
	}
}

namespace DevExpress.XtraGrid.Scrolling
{
	/// <summary>
	/// Lays out and scrolls the rows of a GridControl's main view: a DataGridView in virtual mode
	/// whose cells the view paints and edits itself.
	/// </summary>
	public class GridRowsControl : DataGridView, IMessageFilter
	{
		public GridRowsControl()
		{
			DoubleBuffered = true;
			VirtualMode = true;
			ReadOnly = true;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			AllowUserToResizeRows = false;
			AllowUserToOrderColumns = false;
			EditMode = DataGridViewEditMode.EditProgrammatically;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			BorderStyle = BorderStyle.None;
			BackgroundColor = SystemColors.Window;
			RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			StandardTab = true;
			ShowCellToolTips = true;
		}

		/// <summary>
		/// The view fills the rows and binds none: a new binding context, which Mono hands down when a
		/// control beside the grid is first shown, does not rebind them and move the current cell to the first row.
		/// </summary>
		protected override void OnBindingContextChanged(EventArgs e)
		{
		}

		/// <summary>
		/// Without rows the scroll bar goes back to the top (Mono leaves it where it was, and a
		/// row later scrolled into view ended that far below it).
		/// </summary>
		protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
		{
			base.OnRowsRemoved(e);
			if (RowCount == 0) VerticalScrollBar.Value = 0;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			Application.AddMessageFilter(this);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Application.RemoveMessageFilter(this);
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// The wheel turned over the rows scrolls them while another control of their window has the
		/// focus (Mono hands the wheel to the focused control, not to the one under the pointer).
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg != 0x20A || !Visible) return false;
			Control target = Control.FromHandle(m.HWnd);
			Point p = PointToClient(Cursor.Position);
			if (target == null || target == this || target.FindForm() != FindForm() || !ClientRectangle.Contains(p)) return false;
			OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, (short)((long)m.WParam >> 16)));
			return true;
		}
	}
}

namespace DevExpress.XtraGrid.Repository
{
	/// <summary>The editor a grid view shows over the cell being edited.</summary>
	public class GridInplaceEditor
	{
		public BaseEdit Editor { get; private set; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object InitialValue { get; private set; }

		public bool IsShown
		{
			get { return Editor != null; }
		}

		public void Show(Control host, BaseEdit editor, int rowHandle, GridColumn column, Rectangle bounds)
		{
			Editor = editor;
			RowHandle = rowHandle;
			Column = column;
			InitialValue = editor.EditValue;
			editor.Bounds = bounds;
			host.Controls.Add(editor);
			editor.Focus();
		}

		public void Hide()
		{
			BaseEdit editor = Editor;
			Editor = null;
			Column = null;
			if (editor == null) return;
			if (editor.Parent != null) editor.Parent.Controls.Remove(editor);
			editor.Dispose();
		}
	}
}
