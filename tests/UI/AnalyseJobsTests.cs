/*
 * Drives the main window's log analysis features against the loaded sample log and checks what
 * they leave in the grids, wizards, dialogs and files. Each test opens its own window with the
 * sample log and acts through the container's actions, the mode's bar items or the named controls
 * found inside them, then pumps or waits, because results show up only once the message loop has
 * run. Windows that open modally are answered by handlers registered with Modal.When before the
 * action that opens them. Two attach tests share a backup writer that builds a minimal tape-format
 * file from descriptor blocks and streams.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Modes;
using Quest.LogReader.SqlServer.UI.Reports;
using Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard;
using Xunit;
using SQL_LSN = Quest.DatabaseReader.SqlServer.PL.SQL_LSN;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	/// <summary>
	/// Filtering, grouping, reconstructing, table views, printing and exports of the loaded sample log, run from the
	/// container the way its toolbar and the mode's panes run them.
	/// </summary>
	public class AnalyseJobsTests
	{
		private static GridView dmlGrid(Control container)
		{
			// The DML mode's grid is found by its field name inside the container; its main view
			// is the view the tests filter, focus and read.
			return (GridView)Ui.Find<GridControl>(Ui.Find<ModeLogDMLControl>(container), "m_grid").MainView;
		}

		private static void next(Form wizard)
		{
			// Pumping after each click lets the wizard switch to its next page before the caller
			// looks for that page's controls.
			Ui.Find<Button>(wizard, "btnNext").PerformClick();
			Ui.Pump();
		}

		/// <summary>Into the condition step of the table history wizard, with a value for the table's key column.</summary>
		private static void chooseTable(Form wizard, string tableName, string key)
		{
			// The first Next leaves the wizard's opening page for the one holding the table box.
			next(wizard);
			LookUpEdit table = Ui.Find<LookUpEdit>(wizard, "m_boxTable");
			// The items are read through TypeDescriptor because their type is not known here. If
			// two items had the same TableName, the last one would stay selected.
			foreach (object item in (IEnumerable)table.Properties.DataSource)
			{
				if ((string)TypeDescriptor.GetProperties(item)["TableName"].GetValue(item) == tableName)
					table.EditValue = item;
			}
			// The second Next reaches the condition grid, whose first row takes the key value as
			// text, so a value that does not parse can be entered.
			next(wizard);
			GridView conditions = (GridView)Ui.Find<GridControl>(wizard, "m_grid").MainView;
			conditions.SetRowCellValue(0, conditions.Columns["Value"], key);
		}

		[Fact]
		public void FilterPanelKeepsTheCheckedTablesCommands()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				GridView grid = dmlGrid(container);
				// A row well inside the list, so the check below shows whether opening the filter
				// panel moved the focus.
				grid.FocusedRowHandle = 24;
				container.ShowFilter = true;
				Ui.Pump();
				// the panel's first showing leaves the focused row where it was
				Assert.Equal(24, grid.FocusedRowHandle);
				Ui.Find<CheckBox>(container, "m_chkTables").Checked = true;
				CheckedListBox tables = Ui.Find<CheckedListBox>(container, "m_boxTables");
				// Only dbo.RSVP stays checked; every other table is unchecked, so the applied
				// filter can keep nothing else.
				for (int i = 0; i < tables.Items.Count; i++)
					tables.SetItemChecked(i, tables.Items[i].ToString() == "dbo.RSVP");
				Ui.Find<Button>(container, "m_btnApply").PerformClick();
				Ui.Pump();

				// At least one row must remain, and fewer than the 129 commands of the unfiltered
				// list.
				Assert.InRange(grid.DataRowCount, 1, 128);
				for (int i = 0; i < grid.DataRowCount; i++)
					Assert.Equal("dbo.RSVP", grid.GetRowCellValue(i, grid.Columns["Table"]));
			}
		}

		private static void clickMenu(ModeLogDMLControl mode, string item)
		{
			((DevExpress.XtraBars.BarItem)Ui.Field(mode, item)).PerformClick();
		}

		[Fact]
		public void QuickFiltersKeepTheFocusedRowsTransactionOrRow()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				ModeLogDMLControl mode = Ui.Find<ModeLogDMLControl>(container);
				GridView grid = dmlGrid(container);
				// the fourth command inserts a Dinners row that a later command deletes
				grid.FocusedRowHandle = 3;
				// The row object is kept so that, after filtering, the focus can be shown to still
				// be on the same command, whatever its new handle is.
				object insert = grid.GetRow(3);
				object transaction = grid.GetRowCellValue(3, grid.Columns["Transaction"]);

				clickMenu(mode, "m_btnFilterTransaction");
				// The wait ends once the row count falls below the unfiltered 129.
				Ui.WaitFor(delegate { return grid.DataRowCount < 129; });
				for (int i = 0; i < grid.DataRowCount; i++)
					Assert.Equal(transaction, grid.GetRowCellValue(i, grid.Columns["Transaction"]));
				Assert.Same(insert, grid.GetRow(grid.FocusedRowHandle));

				// Clearing the first filter and focusing row 3 again make the second quick filter
				// start from the same state as the first.
				grid.ClearColumnsFilter();
				grid.FocusedRowHandle = 3;
				clickMenu(mode, "m_btnFilterRowChanges");
				Ui.WaitFor(delegate { return grid.DataRowCount < 129; });
				// The row's insert and its later delete, as the comment on row 3 says.
				Assert.Equal(2, grid.DataRowCount);
				Assert.Same(insert, grid.GetRow(grid.FocusedRowHandle));
			}
		}

		[Fact]
		public void GroupingOffUngroupsTheRows()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				GridView grid = dmlGrid(container);
				container.ShowGrouping = true;
				Assert.True(grid.GridControl.GroupPanel.Visible);
				grid.Columns["Table"].GroupIndex = 0;
				// With a group by table, group rows are shown alongside the data rows, so the two
				// counts differ; after grouping is switched off they must match again.
				Assert.NotEqual(grid.DataRowCount, grid.GridControl.RowsControl.RowCount);

				container.ShowGrouping = false;
				Assert.False(grid.GridControl.GroupPanel.Visible);
				Assert.Empty(grid.GroupedColumns);
				Assert.Equal(grid.DataRowCount, grid.GridControl.RowsControl.RowCount);
			}
		}

		/// <summary>
		/// The history of the table's row with that key, built through the wizard that the toolbar's
		/// button opens.
		/// </summary>
		internal static ModeLogTVControl OpenTableHistory(MainContainerControl container, string tableName, string key)
		{
			// Registered before the action so that the handler answers the wizard when it opens.
			Modal.When(delegate(TableViewWizard wizard)
			{
				chooseTable(wizard, tableName, key);
				next(wizard);
				// The last Next is pressed only after the Back button is hidden on the page the
				// previous Next reached.
				Ui.WaitFor(delegate { return Ui.Find<Button>(wizard, "btnBack").Visible == false; });
				next(wizard);
			});
			container.ExecuteAction(ActionCode.CreateTableView);
			ModesContainerControl modes = (ModesContainerControl)container.RealMode;
			// Both conditions are needed: the handler has finished and the modes container now
			// shows a table view.
			Ui.WaitFor(delegate { return Modal.Done && modes.ShowMode is ModeLogTVControl; });
			Modal.Check();
			return (ModeLogTVControl)modes.ShowMode;
		}

		[Fact]
		public void TableHistoryOpensAViewOfTheRowsChanges()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				ModeLogTVControl view = OpenTableHistory(window.Container, "dbo.RSVP", "1");
				Assert.StartsWith("#VIEW", view.ModeName);
				// the row with key 1 was inserted and deleted
				GridView rows = (GridView)Ui.Find<GridControl>(view).MainView;
				Assert.Equal(2, rows.DataRowCount);
			}
		}

		[Fact]
		public void TableHistoryKeepsTheConditionStepOnAValueThatDoesNotParse()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				bool error = false;
				using (TableViewWizard wizard = new TableViewWizard(container.LogReader))
				{
					wizard.Show();
					// The error box is told apart by its caption, the application's name, and by
					// being neither the wizard nor the main form.
					Modal.When(delegate(Form f) { return f.Text == Settings.AppName && !(f is TableViewWizard) && f != window.Form; },
						delegate(Form box) { error = true; box.Close(); });
					// The text "one" is given as the value of the key column, so the value does
					// not parse.
					chooseTable(wizard, "dbo.RSVP", "one");
					object filter = wizard.Properties.Filter;
					next(wizard);

					Assert.True(error);
					Assert.True(Ui.Find<GridControl>(wizard, "m_grid").Visible);
					// The filter object is unchanged, so the failed step did not replace it.
					Assert.Same(filter, wizard.Properties.Filter);
				}
			}
		}

		[Fact]
		public void ReconstructAllFillsTheCheckedRowsImages()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				ModeLogDMLControl mode = Ui.Find<ModeLogDMLControl>(container);
				GridView grid = dmlGrid(container);
				// the second command updates a Dinners row: its images come from the data file's pages
				LogRecord update = ((LogCommand)TypeDescriptor.GetProperties(grid.GetRow(1))["Command"].GetValue(grid.GetRow(1))).Record;
				Assert.Equal(ReconstructState.NotReconstructed, update.ReconstructState);

				// Every row is checked first, since the reconstruction works on the checked rows.
				clickMenu(mode, "m_btnCheckAll");
				Ui.Pump();
				clickMenu(mode, "m_btnReconstructAll");
				// Waits only for the state to change; the asserts below then require that it
				// became Reconstructed with both images.
				Ui.WaitFor(delegate { return update.ReconstructState != ReconstructState.NotReconstructed; });

				Assert.Equal(ReconstructState.Reconstructed, update.ReconstructState);
				Assert.NotNull(update.DataOld);
				Assert.NotNull(update.DataNew);
			}
		}

		[Fact]
		public void ABackupOfAnotherDatabaseIsNotAttached()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				bool error = false;
				using (QueryBackupDialog dialog = new QueryBackupDialog())
				{
					dialog.Reader = container.LogReader;
					dialog.Show();
					// The box gets the path of a backup file from the sample data before the
					// dialog's accept button is clicked.
					Ui.Find<TextBox>(dialog).Text = SampleData.GetFile("sample2008r2_dbareports.bak");
					Modal.When(delegate(Form f) { return f.Text == Settings.AppName && f != window.Form; },
						delegate(Form box) { error = true; box.Close(); });
					((Button)dialog.AcceptButton).PerformClick();

					Assert.True(error);
					Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
					Assert.False(container.LogReader.IsAttachedBackward);
				}
			}
		}

		[Fact]
		public void ABackupOfTheDatabaseIsAttachedAndTheRowsAreRebuiltFromIt()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				LogReaderSQL reader = window.Container.LogReader;
				// The backup is given the reader's own family id and its last log position, so it
				// claims to be a backup of the loaded database.
				string backup = backupOf(SampleData.GetFile("sample2008.mdf"), reader.DBInfo.DatabaseFamilyID, reader.Records.LastKey.ToSqlLsn());
				try
				{
					using (QueryBackupDialog dialog = new QueryBackupDialog())
					{
						dialog.Reader = reader;
						dialog.Show();
						Ui.Find<TextBox>(dialog).Text = backup;
						((Button)dialog.AcceptButton).PerformClick();
						Assert.Equal(DialogResult.OK, dialog.DialogResult);
					}
					Assert.True(reader.IsAttachedBackward);

					// the update of dinner 1, rebuilt from the backup's pages and from the data file's
					string[] undo = new string[2];
					// The same command is rebuilt by the reader with the backup attached and by
					// the sample reader, and the two undo scripts must be identical.
					LogReaderSQL[] readers = { reader, SampleLog.Reader };
					for (int i = 0; i < readers.Length; i++)
					{
						LogRecord record = readers[i].Records[readers[i].Commands[1].RecordIndex];
						ObjectInfo info = record.GetObjectInfo(false);
						readers[i].ParseRecordData(ref record, ref info);
						readers[i].ReconstructRecord(ref record, ref info, null);
						Assert.Equal(ReconstructState.Reconstructed, record.ReconstructState);
						undo[i] = ScriptGenerator.GetUndoSQL(record, info, true);
					}
					Assert.Contains("N'Talak about MVC'", undo[0]);
					Assert.Equal(undo[1], undo[0]);
				}
				finally
				{
					// The temporary backup is removed even when an assertion above fails.
					File.Delete(backup);
				}
			}
		}

		/// <summary>
		/// A full backup in tape format of the data file as it stands, taken at the log position
		/// given: the tape, backup set and configuration blocks, then a data block with the file's
		/// pages.
		/// </summary>
		private static string backupOf(string dataFile, Guid family, SQL_LSN last)
		{
			// GetTempFileName already creates an empty file; File.Create below overwrites it.
			string path = Path.GetTempFileName();
			// An 8-byte header, the id "SCIN" then the total length, followed by a 0xE8-byte body
			// whose field offsets are counted from byte 8.
			byte[] config = new byte[8 + 0xE8];
			Encoding.ASCII.GetBytes("SCIN").CopyTo(config, 0);
			BitConverter.GetBytes(config.Length).CopyTo(config, 4);
			config[8 + 0x08] = Quest.DatabaseReader.SqlServer.PL.SQL_BACKUP_TYPE.Full;
			BitConverter.GetBytes((ushort)1600).CopyTo(config, 8 + 0x10);
			config[8 + 0x13] = 10;
			Quest.DatabaseReader.SqlServer.PL.DataReader.WriteStruct(config, 8 + 0x22, last);
			// The 16-byte family id at body offset 0xD8 ends at 0xE8, exactly the end of the body.
			family.ToByteArray().CopyTo(config, 8 + 0xD8);
			using (FileStream file = File.Create(path))
			{
				// The order written: tape block, backup set block, then each descriptor followed
				// by its stream, configuration first and the data file's bytes last.
				mtfBlock(file, "TAPE", 96);
				mtfBlock(file, "SSET", 52);
				mtfBlock(file, "MSCI", 52);
				mtfStream(file, "MQCI", config);
				mtfBlock(file, "MSDA", 52);
				mtfStream(file, "MQDA", File.ReadAllBytes(dataFile));
			}
			return path;
		}

		/// <summary>
		/// A descriptor block: its id and a common header whose streams start at its end.
		/// </summary>
		private static void mtfBlock(Stream file, string id, int length)
		{
			// Zero-filled except the four-character id at 0 and the block's length as an unsigned
			// 16-bit value at 8, so a length over 65535 would not fit.
			byte[] block = new byte[length];
			Encoding.ASCII.GetBytes(id).CopyTo(block, 0);
			BitConverter.GetBytes((ushort)length).CopyTo(block, 8);
			file.Write(block, 0, block.Length);
		}

		/// <summary>
		/// A stream: its id, a header with the data's length, the data, then up to a 4-byte boundary.
		/// </summary>
		private static void mtfStream(Stream file, string id, byte[] data)
		{
			byte[] header = new byte[22];
			Encoding.ASCII.GetBytes(id).CopyTo(header, 0);
			// The data's length is written as a 64-bit value at offset 8 of the 22-byte header.
			BitConverter.GetBytes((long)data.Length).CopyTo(header, 8);
			file.Write(header, 0, header.Length);
			file.Write(data, 0, data.Length);
			// Pads to a 4-byte boundary: at position 27, -27 & 3 is 1, so one zero byte brings it
			// to 28; at most 3 bytes are ever needed.
			file.Write(new byte[3], 0, (int)(-file.Position & 3));
		}

		[Fact]
		public void PrintShowsThePagesOfTheModesGrid()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				// Starting at -1 lets the wait end even when the preview shows no pages, so a zero
				// count can reach the assertion.
				int pages = -1;
				// The preview is recognised as a form other than the main window whose single
				// child is a flow panel; each page is one child of that panel.
				Modal.When(delegate(Form f) { return f != window.Form && f.Controls.Count == 1 && f.Controls[0] is FlowLayoutPanel; }, delegate(Form preview)
				{
					pages = preview.Controls[0].Controls.Count;
					preview.Close();
				});
				container.ExecuteAction(ActionCode.Print);
				Ui.WaitFor(delegate { return pages >= 0; });

				Assert.True(pages > 1);
			}
		}

		[Fact]
		public void PrintOfTheSummaryShowsItsFieldsBelowItsTitle()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				Control mode = window.ShowMode("Summary");
				System.Drawing.Bitmap page = null;
				int pages = 0;
				Modal.When(delegate(Form f) { return f != window.Form && f.Controls.Count == 1 && f.Controls[0] is FlowLayoutPanel; }, delegate(Form preview)
				{
					pages = preview.Controls[0].Controls.Count;
					// The first page's image is copied before the preview is closed.
					page = new System.Drawing.Bitmap(((PictureBox)preview.Controls[0].Controls[0]).Image);
					preview.Close();
				});
				window.Container.ExecuteAction(ActionCode.Print);
				Ui.WaitFor(delegate { return page != null; });

				// The database's long name takes two lines below the title, and the page's picture follows on the same page,
				// 2 points below the title's blue line, inside the 60 margins of the page. It is drawn at 100 points an inch
				// from the screen's 96 and shrunk to the 1049 by 647 left; the auto shrink value is seen there.
				Assert.Equal(1, pages);
				// Scans down the column at x 1000 from the top margin of 60 until the first pixel
				// that is bluish, with blue at least 200 and red at most 160: the title's line.
				int top = 60;
				while (page.GetPixel(1000, top).B < 200 || page.GetPixel(1000, top).R > 160)
					top++;
				Label value = (Label)Ui.Field(mode, "m_lblautoShrink");
				// The label's bounds are taken in the mode's own coordinates, the same ones the
				// page's picture is drawn from.
				System.Drawing.Rectangle at = mode.RectangleToClient(value.RectangleToScreen(value.ClientRectangle));
				// Scale from mode pixels to page pixels, never above 100/96. For a mode 1007 by
				// 500, 1007 * 100 / 96 is about 1049, so the first ratio is about 1 and k is about
				// 1.04.
				float k = Math.Min(1f, Math.Min(1049f / (mode.Width * 100f / 96), 647f / (mode.Height * 100f / 96))) * 100f / 96;
				int drawn = 0;
				// Each label pixel is mapped onto the page at 60 + x * k across and top + 2 + y *
				// k down, and dark page pixels there are counted.
				for (int y = at.Top; y < at.Bottom; y++)
					for (int x = at.Left; x < at.Right; x++)
						if (page.GetPixel((int)(60 + x * k), (int)(top + 2 + y * k)).GetBrightness() < 0.5)
							drawn++;
				Assert.Equal("True", value.Text);
				Assert.True(drawn > 20, drawn + " dark points");
			}
		}

		[Fact]
		public void ExportMenuOffersEachFileFormat()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				MainContainerControlEnterprise container = window.Container;
				// A bar manager tied to the window's form gives the container a bar to fill.
				DevExpress.XtraBars.BarManager manager = new DevExpress.XtraBars.BarManager(new Container());
				manager.Form = window.Form;
				DevExpress.XtraBars.Bar bar = new DevExpress.XtraBars.Bar(manager, "Tools");
				container.InitializeToolbar(bar);

				DevExpress.XtraBars.PopupMenu menu = null;
				// If several buttons had drop-downs, the last one's menu would be the one checked.
				foreach (DevExpress.XtraBars.BarItemLink link in bar.ItemLinks)
				{
					DevExpress.XtraBars.BarButtonItem button = link.Item as DevExpress.XtraBars.BarButtonItem;
					if (button != null && button.DropDownControl != null) menu = button.DropDownControl;
				}
				// The menu's items must carry exactly these four formats as tags, in this order.
				Assert.Equal(new object[] { Reporting.ExportFormat.Csv, Reporting.ExportFormat.Html, Reporting.ExportFormat.Xml, Reporting.ExportFormat.Database },
					menu.ItemLinks.Cast<DevExpress.XtraBars.BarItemLink>().Select(delegate(DevExpress.XtraBars.BarItemLink l) { return l.Item.Tag; }).ToArray());
			}
		}

		[Fact]
		public void ExportWritesEachFormatOfTheShownCommands()
		{
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				ModeLogDMLControl mode = Ui.Find<ModeLogDMLControl>(window.Container);
				string file = Path.GetTempFileName();
				try
				{
					// Each exporter gets a new stream from File.Create over the same path, which
					// truncates the file, so each read sees only that format's output.
					mode.Export(new ExporterToCsv(false, File.Create(file)), null);
					Assert.Contains("dbo.RSVP", File.ReadAllText(file));
					mode.Export(new ExporterToHtm(false, File.Create(file)), null);
					Assert.Contains("<table", File.ReadAllText(file).ToLowerInvariant());
					mode.Export(new ExporterToXml(false, File.Create(file)), null);
					Assert.Contains("dbo.RSVP", File.ReadAllText(file));
				}
				finally
				{
					File.Delete(file);
				}
			}
		}
	}
}
