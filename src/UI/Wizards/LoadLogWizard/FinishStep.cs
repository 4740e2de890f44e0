/*
 * Closes the load-log wizard. The first time the step is selected, it sets the title and calls
 * FixFinishStep, which locks the wizard and marks it successful. Each time the step is selected,
 * it rebuilds the summary from the reader's records: the count, then the first and last dates, or
 * "unknown" texts for dates it does not have.
 */
using System;
using System.Text;

using Quest.LogReader.SqlServer.PL;
using Quest.Windows.UI;
using Quest.Windows.UI.Wizard.Controls;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Shows how many records were loaded and the dates of the first and last of them.
	/// </summary>
	public class FinishStep : Finish
	{
		public FinishStep()
		{
			StepName = "Finish";
			TopText = string.Empty;
			LeftBackground = Settings.Images.WizardLeft;
			Name = "FinishStep";
		}

		protected LoadLogWizard Wizard
		{
			get { return WizardForm as LoadLogWizard; }
		}

		public override void OnFirstSelect()
		{
			base.OnFirstSelect();
			Title = string.Format(Settings.GetString("IsCompleted"), Wizard.Title);
			// From here on the wizard offers no Back, Next or Cancel, and WizardResult is true.
			Wizard.FixFinishStep();
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected(e);
			LogRecordCollection records = Wizard.Properties.LogReader.Records;
			// A null record collection counts as zero records, and no dates are then read from it.
			long count = records == null ? 0 : records.Count;
			StringBuilder summary = new StringBuilder();
			summary.AppendLine(Settings.GetString("Wizard_LoadLog_FinishLoadTotal", count));
			// A date the log does not hold is read as DateTime.MinValue.
			DateTime first = count > 0 ? records.FirstDate : DateTime.MinValue;
			DateTime last = count > 0 ? records.LastDate : DateTime.MinValue;
			// Example: with 0 records, both dates stay at DateTime.MinValue, so both "unknown"
			// texts are used.
			if (first != DateTime.MinValue)
				summary.AppendLine(Settings.GetString("Wizard_LoadLog_FinishFirstDate", first));
			else
				summary.AppendLine(Settings.GetString("Wizard_LoadLog_FinishFirstDateUnknown"));
			if (last != DateTime.MinValue)
				summary.Append(Settings.GetString("Wizard_LoadLog_FinishLastDate", last));
			else
				summary.Append(Settings.GetString("Wizard_LoadLog_FinishLastDateUnknown"));
			Summary = summary.ToString();
		}
	}
}
