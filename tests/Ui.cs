using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quest.LogReader.SqlServer.Tests
{
	/// <summary>
	/// Drives the program's forms in tests: lets queued window messages run, finds controls by name or
	/// type and reads the fields their designer code keeps.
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

		/// <summary>
		/// The first control of that type below the root, searched depth first; null when there is none.
		/// </summary>
		public static T Find<T>(Control root) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				T found = c as T ?? Find<T>(c);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// A field that the control's designer code keeps, such as a bar item, a menu or a grid column.
		/// </summary>
		public static object Field(Control control, string name)
		{
			return control.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
		}
	}
}
