using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.UI.Modes.LogRecordControls;
using Quest.LogReader.SqlServer.UI.Modes.LogSummaryControls;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	/// <summary>
	/// The sample database's log read once through the wizard into a main window.
	/// </summary>
	public sealed class LoadedWindow : IDisposable
	{
		public readonly MainWindow Window = new MainWindow();

		public LoadedWindow()
		{
			ReadLogTests.ReadFiles(Window, SampleData.GetFile("sample2008.mdf"), SampleData.GetFile("sample2008_log.ldf"));
		}

		public void Dispose()
		{
			Window.Dispose();
		}
	}

	/// <summary>
	/// The tabs of a loaded log: summary, statistics, row changes with a record's details, the
	/// transactions, and finding text.
	/// </summary>
	public class BrowseLogTests : IClassFixture<LoadedWindow>
	{
		private readonly MainWindow m_window;
		private readonly MainContainerControl m_container;

		public BrowseLogTests(LoadedWindow loaded)
		{
			m_window = loaded.Window;
			m_container = m_window.Container;
		}

		private Control showMode(string modeName)
		{
			return m_window.ShowMode(modeName);
		}

		[Fact]
		public void SummaryShowsTheLogFileAndItsVirtualFiles()
		{
			LogFileInfoControl file = Ui.Find<LogFileInfoControl>(showMode("Summary"), "LogFileInfoControl");
			Assert.Equal("NerdDinner_log", file.FileName.Trim());
			Assert.Equal(SampleData.GetFile("sample2008_log.ldf"), file.FilePath);
			Assert.Equal("576 KB", file.FileSize);
			Assert.Equal(2, file.Detail.Count);
			// Collapsed, it still shows the file's fields above the link to its virtual files.
			Assert.True(file.Height > Ui.Find<Control>(file, "m_boxFilePath").Bottom);
		}

		[Fact]
		public void StatisticsCountTheChangesAndRecountThemFromADate()
		{
			Control mode = showMode("Analisys");
			ChartControl chart = Ui.Find<ChartControl>(Ui.Find<Control>(mode, "ChartChangesControl"), "m_chart");
			Assert.Equal(new double[] { 66, 7, 55 }, changes(chart));

			// From a date on, the counts are those of the records since then.
			DateTime from = new DateTime(2012, 8, 29);
			double inserts = 0;
			LogRecordCollection records = m_container.LogReader.Records;
			for (long i = 0; i < records.Count; i++)
			{
				if (records[i].IsDML && records[i].Operation == LogOperation.LOP_INSERT_ROWS && records[i].OperationDate >= from)
					inserts++;
			}
			Ui.Find<DateEdit>(mode, "m_boxFromDate").EditValue = from;
			Ui.Find<Button>(mode, "m_btnRecalc").PerformClick();
			Ui.Pump();
			Assert.True(inserts > 0 && inserts < 66);
			Assert.Equal(inserts, changes(chart)[0]);

			Ui.Find<DateEdit>(mode, "m_boxFromDate").EditValue = DBNull.Value;
			Ui.Find<Button>(mode, "m_btnRecalc").PerformClick();
			Ui.Pump();
			Assert.Equal(new double[] { 66, 7, 55 }, changes(chart));
		}

		private static double[] changes(ChartControl chart)
		{
			SeriesPointCollection points = chart.Series["Data"].Points;
			return new double[] { points[0].Values[0], points[1].Values[0], points[2].Values[0] };
		}

		[Fact]
		public void RowChangeShowsItsValuesAndUndoAndLeadsToTheNextChangeOfItsRow()
		{
			ModeLogDMLControl mode = (ModeLogDMLControl)showMode("LogDML");
			GridView rows = (GridView)Ui.Find<GridControl>(mode, "m_grid").MainView;
			Assert.Equal(129, rows.DataRowCount);
			rows.FocusedRowHandle = 2;
			Ui.WaitFor(delegate { return mode.ActiveRecord != null && mode.ActiveRecord.Operation == LogOperation.LOP_INSERT_ROWS; });

			GridControl data = Ui.Find<GridControl>(Ui.Find<Control>(mode, "m_ctrlData"), "m_grid");
			Ui.WaitFor(delegate { return data.DataSource != null; });
			// The values fill the pane; the other panels of the pane are behind them.
			Assert.True(data.Height > 100, "values grid " + data.Height + " high");
			DataRow title = ((DataTable)data.DataSource).Select("name = 'Title'")[0];
			Assert.StartsWith("Anoter Dinner at 24/08/2012", title["new_value"].ToString());
			Assert.Equal(string.Empty, title["old_value"].ToString());
			string undo = Ui.Find<SyncScriptControl>(Ui.Find<Control>(mode, "m_ctrlUndo"), "m_viewer").Text;
			Assert.Contains("DELETE FROM [dbo].[Dinners]", undo);
			Assert.Contains("[DinnerID] = 3", undo);

			// The next change of the same row is its deletion.
			m_container.ExecuteAction(ActionCode.GoNextChange);
			Ui.WaitFor(delegate { return rows.FocusedRowHandle != 2; });
			Assert.Equal(LogOperation.LOP_DELETE_ROWS, mode.ActiveRecord.Operation);
			Ui.WaitFor(delegate { return data.DataSource != null; });
			Assert.StartsWith("Anoter Dinner at 24/08/2012", ((DataTable)data.DataSource).Select("name = 'Title'")[0]["old_value"].ToString());
		}

		[Fact]
		public void FullLogAndTransactionsListTheirRowsAndATransactionItsRecords()
		{
			Control full = showMode("LogFull");
			Assert.Equal(2282, ((GridView)Ui.Find<GridControl>(full, "m_grid").MainView).DataRowCount);

			Control transactions = showMode("TRN");
			GridView rows = (GridView)Ui.Find<GridControl>(transactions, "m_grid").MainView;
			Assert.Equal(129, rows.DataRowCount);
			// The transaction that created the foreign key holds that one command.
			rows.FocusedRowHandle = 12;
			GridControl records = Ui.Find<GridControl>(Ui.Find<Control>(transactions, "m_ctrlRecord"), "m_grid");
			Ui.WaitFor(delegate { return records.DataSource != null && ((GridView)records.MainView).DataRowCount == 1; });
		}

		[Fact]
		public void TheFullLogScrollsWithTheWheelTurnedOverItAndToTheRowItsNavigatorMovesTo()
		{
			GridControl grid = Ui.Find<GridControl>(showMode("LogFull"), "m_grid");
			DataGridView rows = grid.RowsControl;
			Button first = Ui.Find<FlowLayoutPanel>(grid.EmbeddedNavigator).Controls.OfType<Button>().First();
			first.PerformClick();
			Assert.Equal(0, firstShown(rows));
			// Each notch of the wheel scrolls three rows, though the container has the focus.
			wheel(rows, -120);
			wheel(rows, -120);
			Assert.Equal(6, firstShown(rows));
			// The navigator's First shows the first row again, which it leaves focused.
			first.PerformClick();
			Assert.Equal(0, firstShown(rows));
		}

		private static int firstShown(DataGridView rows)
		{
			return rows.HitTest(rows.Width / 2, rows.ColumnHeadersHeight + 2).RowIndex;
		}

		/// <summary>
		/// A notch of the wheel as Mono hands it on: to the focused control, here the container, with
		/// the pointer over the rows.
		/// </summary>
		private void wheel(DataGridView rows, int delta)
		{
			Cursor.Position = rows.PointToScreen(new Point(rows.Width / 2, rows.Height / 2));
			Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null,
				new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null).Invoke(null, new object[] { m_container.Handle, Enum.ToObject(msg, 0x20A), (IntPtr)(delta << 16), IntPtr.Zero });
			Ui.Pump();
		}

		[Fact]
		public void FindSelectsEachNextRowWithTheTextAndTellsWhenThereIsNoneLeft()
		{
			ModeLogDMLControl mode = (ModeLogDMLControl)showMode("LogDML");
			GridView rows = (GridView)Ui.Find<GridControl>(mode, "m_grid").MainView;
			rows.FocusedRowHandle = 0;
			find("Blackburn");
			Assert.Equal(1, rows.FocusedRowHandle);
			find("Blackburn");
			Assert.Equal(2, rows.FocusedRowHandle);

			string message = null;
			Modal.When(Modal.IsMessageBox, delegate(Form box) { message = Modal.CloseMessageBox(box); });
			find("no such text in the log");
			Ui.WaitFor(delegate { return Modal.Done; });
			Assert.Equal(Settings.GetString("Info_FindNoMoreFound"), message);
			Assert.Equal(2, rows.FocusedRowHandle);
		}

		[Fact]
		public void TextKeptOutOfItsRowIsShownFromItsNodeAndThroughTheRowsPointerShownAndSavedAlsoInItsHistory()
		{
			LogRecord node = null, row = null;
			LogRecordCollection records = SampleLog.Reader.Records;
			for (long i = 0; row == null && i < records.Count; i++)
			{
				if (records[i].Operation != LogOperation.LOP_INSERT_ROWS || records[i].ObjectName != "Dinners")
					continue;
				if (node != null)
					row = records[i];
				else if (records[i].LOP_MODIFY_GetElementArea(0).Length % 2 == 0)
					node = records[i];
			}
			int size = node.LOP_MODIFY_GetElementArea(0).Length - 14;
			string text = "Menu: soup, fish and cake. ";
			while (text.Length < size / 2)
				text += text;
			text = text.Substring(0, size / 2);
			byte[] value = Encoding.Unicode.GetBytes(text);

			using (MainWindow window = new MainWindow())
			{
				ReadLogTests.ReadFiles(window, SampleData.GetFile("sample2008.mdf"), writeOverflowLog(node, row, value));
				LogRecordCollection read = window.Container.LogReader.Records;
				Assert.Equal(LogContext.LCX_TEXT_MIX, read[node.Index].Context);

				// The node's own record shows its fields, and its data cell's menu opens the text.
				DataTable fields = showData(window, "LogFull", read[node.Index]);
				Assert.Equal("Data8", fields.Select("name = 'Node Type'")[0]["new_value"]);
				Assert.Equal(size.ToString(), fields.Select("name = 'Data Size'")[0]["new_value"]);
				Assert.Equal(text, viewText(focusCell(window, fields.Select("name = 'Data'")[0], "m_menuBlobData"), "m_btnBlobNText"));

				// The row's column shows where its value is; the value is read from the node.
				fields = showData(window, "LogDML", read[row.Index]);
				DataRow pointer = fields.Select("CONVERT(new_value, 'System.String') LIKE '[[]BLOB%'")[0];
				Assert.Equal(text, viewText(focusCell(window, pointer, "m_menuImage"), "m_btnShowImage"));
				string saved = Path.Combine(Path.GetDirectoryName(SampleData.GetFile("sample2008.mdf")), "saved_value.bin");
				Modal.ChooseFile(saved);
				click(focusCell(window, pointer, "m_menuImage"), "m_btnSaveImage");
				Assert.Equal(value, File.ReadAllBytes(saved));

				// The history of that row, in a table view, shows and saves it the same way.
				string key = fields.Select("name = 'DinnerID'")[0]["new_value"].ToString();
				ModeLogTVControl view = AnalyseJobsTests.OpenTableHistory(window.Container, "dbo.Dinners", key);
				GridView rows = (GridView)Ui.Find<GridControl>(view, "m_grid").MainView;
				rows.FocusedRowHandle = 0;
				rows.FocusedColumn = rows.Columns["new." + pointer["name"]];
				Assert.Equal(text, viewText(view, "m_btnBlobView"));
				File.Delete(saved);
				Modal.ChooseFile(saved);
				click(view, "m_btnBlobSave");
				Assert.Equal(value, File.ReadAllBytes(saved));
			}
		}

		[Fact]
		public void ALogOfMoreRecordsThanAPageHoldsIsBrowsedPageByPage()
		{
			int searchDepth = Settings.SearchDepth;
			try
			{
				using (MainWindow window = new MainWindow())
				{
					// All of the log is read, not only its last records: with 92 copies of the
					// virtual log file's records, more than the 175,000 a page holds.
					Settings.SearchDepth = 0;
					string log = Path.Combine(Path.GetDirectoryName(SampleData.GetFile("sample2008.mdf")), "long_log.ldf");
					File.Copy(SampleData.GetFile("sample2008_log.ldf"), log, true);
					SampleLog.AddVirtualLogFiles(log, 92);
					ReadLogTests.ReadFiles(window, SampleData.GetFile("sample2008.mdf"), log);
					LogRecordCollection records = window.Container.LogReader.Records;
					Assert.Equal(2, records.PagesCount);
					GridControl grid = Ui.Find<GridControl>(window.ShowMode("LogFull"), "m_grid");
					int other = 1 - records.ActivePageIndex;
					LinkLabel link = Ui.Find<LinkLabel>(grid.EmbeddedNavigator);
					Assert.True(link.Visible);

					Modal.When(delegate(SelectPageDlg dialog)
					{
						ListView pages = Ui.Find<ListView>(dialog);
						Assert.Equal(2, pages.Items.Count);
						pages.Items[other].Selected = true;
						((Button)dialog.AcceptButton).PerformClick();
					});
					typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
					Ui.WaitFor(delegate { return Modal.Done; });
					Modal.Check();
					Assert.Equal(other, records.ActivePageIndex);
					Assert.Equal(records.Pages[other].RecordCount, ((GridView)grid.MainView).DataRowCount);
				}
			}
			finally
			{
				Settings.SearchDepth = searchDepth;
			}
		}

		/// <summary>
		/// The fields of the record's data tab in the mode.
		/// </summary>
		private static DataTable showData(MainWindow window, string modeName, LogRecord record)
		{
			Control mode = window.ShowMode(modeName);
			Assert.True(window.Container.SetActiveRecord(record));
			RecordDataControl control = Ui.Find<RecordDataControl>(mode, "m_ctrlData");
			GridControl data = Ui.Find<GridControl>(control, "m_grid");
			Ui.WaitFor(delegate { return control.LogRecord != null && control.LogRecord.CurrentLSN == record.CurrentLSN && data.DataSource != null; });
			return (DataTable)data.DataSource;
		}

		/// <summary>
		/// Focuses the new value's cell of the field's row in the shown mode's data tab, whose menu
		/// must be the one named; gives the data tab.
		/// </summary>
		private static Control focusCell(MainWindow window, DataRow field, string menuName)
		{
			RecordDataControl control = Ui.Find<RecordDataControl>(window.Mode, "m_ctrlData");
			GridView view = (GridView)Ui.Find<GridControl>(control, "m_grid").MainView;
			view.FocusedRowHandle = field.Table.Rows.IndexOf(field);
			view.FocusedColumn = (GridColumn)Ui.Field(control, "m_colNewValue");
			Assert.Same(Ui.Field(control, menuName), typeof(RecordDataControl).GetMethod("getCellPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { view.FocusedColumn, view.FocusedRowHandle }));
			return control;
		}

		/// <summary>
		/// Clicks the control's bar item and waits until the windows it opens are answered.
		/// </summary>
		private static void click(Control control, string itemName)
		{
			((BarItem)Ui.Field(control, itemName)).PerformClick();
			Ui.WaitFor(delegate { return Modal.Done; });
			Modal.Check();
		}

		/// <summary>
		/// The text of the data window that the control's bar item opens.
		/// </summary>
		private static string viewText(Control control, string itemName)
		{
			string shown = null;
			Modal.When(delegate(DataViewForm form) { shown = Ui.Find<Control>(form, "m_boxText").Text; Modal.Cancel(form); });
			click(control, itemName);
			return shown;
		}

		/// <summary>
		/// A copy of the sample log in which, as SQL Server logs a value kept out of its row, the
		/// node's insert becomes the insert of a text page's data node (context LCX_TEXT_MIX) that
		/// holds the value, and the row's insert has its longest variable column point to that node.
		/// </summary>
		private static string writeOverflowLog(LogRecord node, LogRecord row, byte[] value)
		{
			string original = SampleData.GetFile("sample2008_log.ldf");
			byte[] file = File.ReadAllBytes(original);

			DataArea area = node.LOP_MODIFY_GetElementArea(0);
			byte[] image = new byte[area.Length];
			image[0] = 0x08;
			BitConverter.GetBytes((ushort)area.Length).CopyTo(image, 2);
			BitConverter.GetBytes(1L).CopyTo(image, 4);
			BitConverter.GetBytes((short)BlobNodeType.Data8).CopyTo(image, 12);
			value.CopyTo(image, 14);
			patch(file, node, 23, new byte[] { (byte)LogContext.LCX_TEXT_MIX });
			patch(file, node, area.Offset, image);

			// A row-overflow pointer: type 2, the value's size at 12 and the node's row at 16.
			byte[] link = new byte[24];
			link[0] = 2;
			BitConverter.GetBytes(value.Length).CopyTo(link, 12);
			BitConverter.GetBytes(node.PageID.PageNo).CopyTo(link, 16);
			BitConverter.GetBytes(node.PageID.FileID).CopyTo(link, 20);
			BitConverter.GetBytes(node.SlotID).CopyTo(link, 22);

			// The row: status, fixed part, column count and null bitmap, then the ends of the
			// variable columns and their data.
			area = row.LOP_MODIFY_GetElementArea(0);
			byte[] old = DataReader.ExtractBytes(row.Data, area.Offset, area.Length);
			int vars = BitConverter.ToInt16(old, 2);
			vars += 2 + (BitConverter.ToInt16(old, vars) + 7) / 8;
			int count = BitConverter.ToInt16(old, vars);
			int[] ends = new int[count + 1];
			ends[0] = vars + 2 + 2 * count;
			int longest = 0;
			for (int i = 1; i <= count; i++)
			{
				ends[i] = BitConverter.ToInt16(old, vars + 2 * i) & 0x7FFF;
				if (ends[i] - ends[i - 1] > ends[longest + 1] - ends[longest])
					longest = i - 1;
			}
			MemoryStream rebuilt = new MemoryStream();
			rebuilt.Write(old, 0, ends[0]);
			for (int i = 0; i < count; i++)
			{
				if (i == longest)
					rebuilt.Write(link, 0, link.Length);
				else
					rebuilt.Write(old, ends[i], ends[i + 1] - ends[i]);
				int end = (int)rebuilt.Length | (i == longest ? 0x8000 : 0);
				rebuilt.Position = vars + 2 + 2 * i;
				rebuilt.Write(BitConverter.GetBytes((ushort)end), 0, 2);
				rebuilt.Seek(0, SeekOrigin.End);
			}
			Assert.True(rebuilt.Length <= area.Length);
			patch(file, row, area.Offset, rebuilt.ToArray());

			string path = Path.Combine(Path.GetDirectoryName(original), "overflow_log.ldf");
			File.WriteAllBytes(path, file);
			return path;
		}

		/// <summary>
		/// Writes the bytes at the offset in the record where the log file holds it.
		/// </summary>
		private static void patch(byte[] file, LogRecord record, int offset, byte[] bytes)
		{
			SQL_LSN lsn = record.CurrentLSN.ToSqlLsn();
			// A block's offset is counted in sectors from the start of its virtual log file.
			LOG_FILE_HEADER vlf = SampleLog.VirtualLogFiles(file).Find(delegate(LOG_FILE_HEADER candidate) { return candidate.FileSeqNo == lsn.FileId; });
			int block = (int)(vlf.StartOffset + lsn.BlockOffset * 512);
			LOG_BLOCK_HEADER header = (LOG_BLOCK_HEADER)DataReader.ReadStruct(file, block, typeof(LOG_BLOCK_HEADER));
			// The first byte of each sector holds its parity; the byte it stands for is kept at the
			// end of the block.
			Func<int, int> place = delegate(int at) { return at % 512 == 0 ? block + header.TotalSize - 1 - at / 512 : block + at; };
			int slot = header.OffsetSlotArray - (lsn.SlotId - header.StartLsn.SlotId + 1) * 2;
			int start = file[place(slot)] | file[place(slot + 1)] << 8;
			for (int i = 0; i < bytes.Length; i++)
				file[place(start + offset + i)] = bytes[i];
		}

		/// <summary>
		/// Types the text in the bar's find box and presses its Go button.
		/// </summary>
		private void find(string text)
		{
			foreach (ToolStripItem view in m_window.Bar.Items)
			{
				if (view is ToolStripTextBox)
				{
					Assert.True(view.Width > 100);
					view.Text = text;
				}
			}
			foreach (BarItemLink link in m_window.Bar.ItemLinks)
			{
				if (link.Item.Caption == Settings.GetString("Button_FindGo"))
					m_window.Click(link.Item);
			}
			Ui.Pump(300);
		}
	}
}
