using System.IO;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Modes;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	/// <summary>
	/// Exporting the loaded sample log, the way the toolbar runs them.
	/// </summary>
	public class AnalyseJobsTests
	{
		private static MainContainerControlEnterprise open(Form form)
		{
			MainContainerControlEnterprise container = new MainContainerControlEnterprise();
			container.Dock = DockStyle.Fill;
			form.Controls.Add(container);
			form.Show();
			container.ResetData(null, ResetDataReason.Close);
			container.ResetData(SampleLog.Reader, ResetDataReason.Open);
			container.SetMode("LogDML");
			Ui.Pump();
			return container;
		}

		private static ModeLogDMLControl findMode(Control root)
		{
			foreach (Control c in root.Controls)
			{
				if (c is ModeLogDMLControl) return (ModeLogDMLControl)c;
				ModeLogDMLControl inner = findMode(c);
				if (inner != null) return inner;
			}
			return null;
		}

		[Fact]
		public void ExportWritesEachFormatOfTheShownCommands()
		{
			using (Form form = new Form())
			{
				ModeLogDMLControl mode = findMode(open(form));
				Assert.NotNull(mode);
				string file = Path.GetTempFileName();
				try
				{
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
