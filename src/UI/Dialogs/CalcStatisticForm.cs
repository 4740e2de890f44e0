using System;
using System.Threading;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Progress dialog that recalculates a log statistic for a date range.
	/// </summary>
	public class CalcStatisticForm : ProgressDialog
	{
		/// <summary>
		/// Calculates the statistic of the reader's log between the dates on a pool thread while
		/// the dialog is shown over the owner. A failure is rethrown on the calling thread.
		/// </summary>
		public void CalculateStatistic(IWin32Window owner, StatisticInfo statistic, LogReaderSQL reader, DateTime dateFrom, DateTime dateTo)
		{
			Text = Settings.GetString("Title_CalcStatistic");
			Exception exception = null;
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					try
					{
						statistic.Calculate(reader, dateFrom, dateTo, this);
					}
					finally
					{
						CloseDialog();
					}
				}
				catch (Exception ex)
				{
					exception = ex;
				}
			});
			ShowDialog(owner);
			if (exception != null)
				throw exception;
		}
	}
}
