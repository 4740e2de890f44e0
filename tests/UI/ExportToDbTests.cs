/*
 * Tests the Export to Database path: the export dialog picks a target database and table name, an
 * ExporterToDB built from the dialog's values is handed to the container's Export, and the rows
 * that land on a StandIn server are read back with Select. Each test opens its own server and main
 * window with the sample log, so no state carries between tests.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Reports;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	public class ExportToDbTests
	{
		[Fact]
		public void ExportsTheShownOperationsToANewTable()
		{
			using (StandIn server = new StandIn())
			using (MainWindow window = MainWindow.WithSampleLog())
			using (ExportToDbDialog dialog = new ExportToDbDialog())
			{
				// as the toolbar's Export to > Database sets the dialog up and uses what it gives
				MainContainerControl container = window.Container;
				dialog.ConnectParams = server.Connect(String.Empty);
				// The offered table name is the mode caption with slashes and spaces turned into
				// underscores, so a caption such as "a/b c" becomes "a_b_c".
				dialog.TableName = container.ModeCaption.Replace("/", "_").Replace(" ", "_");
				dialog.Show();
				// The database is typed into the dialog's list so that the OK click can close it
				// with DialogResult.OK.
				Ui.Find<ComboBox>(dialog, "m_dbList").Text = StandIn.Database;
				Ui.Find<Button>(dialog, "m_btnOk").PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				container.Export(new ExporterToDB(false, dialog.ConnectParams, dialog.TableName), null);
				DataTable rows = server.Select("SELECT * FROM " + dialog.TableName);
				// 129 is the count of operations the sample log shows in its DML/DDL mode, one row
				// for each.
				Assert.Equal(129, rows.Rows.Count);
				Assert.Equal("dbo.FK_RSVP_Dinners", rows.Rows[0]["ObjectName"]);
			}
		}

		[Fact]
		public void ATableHistoryIsExportedUnderTheNameOffered()
		{
			using (StandIn server = new StandIn())
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				AnalyseJobsTests.OpenTableHistory(window.Container, "dbo.RSVP", "1");
				// the name that the toolbar's Export to > Database offers for the history's tab
				string name = null;
				// The handler is registered before ExportTo because the modal dialog blocks that
				// call; it copies the offered name and cancels, so nothing is exported there.
				Modal.When(delegate(ExportToDbDialog dialog) { name = dialog.TableName; Modal.Cancel(dialog); });
				window.Container.ExportTo(Reporting.ExportFormat.Database);
				// Check rethrows any failure raised inside the dialog's handler.
				Modal.Check();
				window.Container.Export(new ExporterToDB(false, server.Connect(StandIn.Database), name), null);
				// The table history of dbo.RSVP exports two rows.
				Assert.Equal(2, server.Select("SELECT * FROM " + name).Rows.Count);
			}
		}

		[Fact]
		public void AnEmptyTableNameIsRefused()
		{
			using (ExportToDbDialog dialog = new ExportToDbDialog())
			{
				ConnectParams target = new ConnectParams();
				// No StandIn is started here; the test only checks the dialog's name validation.
				target.Server = "127.0.0.1,1";
				target.Database = StandIn.Database;
				dialog.ConnectParams = target;
				dialog.TableName = " ";
				dialog.Show();
				// CloseFirst dismisses the window refusing the blank name, and the dialog stays
				// open with no result.
				Modal.CloseFirst(() => Ui.Find<Button>(dialog, "m_btnOk").PerformClick());
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				dialog.TableName = "T";
				Ui.Find<Button>(dialog, "m_btnOk").PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
		}

		[Fact]
		public void ATableWithNoColumnOfTheExportGetsNoRows()
		{
			using (StandIn server = new StandIn())
			using (MainWindow window = MainWindow.WithSampleLog())
			{
				server.Select("CREATE TABLE Other (x int)");
				MainContainerControl container = window.Container;
				// Other has no column matching the export's columns, so the export throws the
				// empty-mapping error and inserts nothing.
				Exception error = Assert.ThrowsAny<Exception>(() => container.Export(new ExporterToDB(false, server.Connect(StandIn.Database), "Other"), null));
				Assert.Equal(Settings.GetString("Error_EmptyColumnMapping", "Other"), error.Message);
				Assert.Equal(0, server.Select("SELECT * FROM Other").Rows.Count);
			}
		}
	}
}
