using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quest.LogReader.SqlServer.Tests
{
	/// <summary>
	/// Drives the program's forms in tests: lets queued window messages run and finds controls by name.
	/// </summary>
	public static class Ui
	{
		/// <summary>
		/// Runs queued messages until the condition holds; fails after the timeout.
		/// </summary>
		public static void WaitFor(Func<bool> condition, int timeoutMs = 30000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static void Pump(int ms = 100)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			do
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			while (DateTime.Now < end);
		}

		public static T Find<T>(Control root, string name) where T : Control
		{
			Control[] found = root.Controls.Find(name, true);
			Assert.True(found.Length > 0, name + " not found");
			return (T)found[0];
		}
	}
}
