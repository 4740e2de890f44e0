using System;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Modes;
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
			m_container.SetMode(modeName);
			Ui.Pump();
			IModeHandler mode = ((ModesContainerControl)m_container.RealMode).RealMode;
			Assert.Equal(modeName, mode.ModeName);
			return (Control)mode;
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
