using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.LogReader.SqlServer.UI;
using Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard;
using Quest.Windows.UI;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	/// <summary>
	/// The program's main window as its start builds it: the enterprise container in a form, with
	/// the container's toolbar plus the Refresh button on a bar.
	/// </summary>
	public sealed class MainWindow : IDisposable
	{
		public readonly Form Form = new Form();
		public readonly MainContainerControlEnterprise Container = new MainContainerControlEnterprise();
		public readonly Bar Bar;

		public MainWindow()
		{
			Form.Size = new Size(1024, 768);
			Container.Dock = DockStyle.Fill;
			Form.Controls.Add(Container);
			BarManager manager = new BarManager(new System.ComponentModel.Container());
			manager.Form = Form;
			Bar = new Bar(manager, "Tools");
			Container.InitializeToolbar(Bar);
			Bar.ItemLinks.Add(Container.GetToolbarRefresh(), true);
			Form.Show();
			Ui.Pump();
		}

		/// <summary>
		/// The window with a freshly read sample log open in its DML/DDL mode, as the read-log wizard leaves it.
		/// </summary>
		public static MainWindow WithSampleLog()
		{
			MainWindow window = new MainWindow();
			window.Container.ResetData(null, ResetDataReason.Close);
			window.Container.ResetData(SampleLog.Load(), ResetDataReason.Open);
			window.Container.SetMode("LogDML");
			Ui.Pump();
			return window;
		}

		/// <summary>
		/// The mode shown in the container's tabs.
		/// </summary>
		public Control Mode
		{
			get { return (Control)((ModesContainerControl)Container.RealMode).RealMode; }
		}

		/// <summary>
		/// Shows the mode of that name, as its tab does.
		/// </summary>
		public Control ShowMode(string modeName)
		{
			Container.SetMode(modeName);
			Ui.Pump();
			Assert.Equal(modeName, ((IModeHandler)Mode).ModeName);
			return Mode;
		}

		/// <summary>
		/// Clicks the bar's button of the item.
		/// </summary>
		public void Click(BarItem item)
		{
			string tip = string.IsNullOrEmpty(item.Hint) ? item.Caption : item.Hint;
			foreach (ToolStripItem view in Bar.Items)
			{
				if (view.Text == item.Caption && view.ToolTipText == tip)
				{
					view.PerformClick();
					return;
				}
			}
			Assert.True(false, item.Caption + " is not on the bar");
		}

		/// <summary>
		/// Presses Read log; the wizard is driven by the action.
		/// </summary>
		public void ReadLog(Action<LoadLogWizard> drive)
		{
			Modal.When(drive);
			Click(Bar.ItemLinks[0].Item);
			Ui.WaitFor(delegate { return Modal.Done; });
			Modal.Check();
		}

		public void Dispose()
		{
			Form.Close();
			Form.Dispose();
			Ui.Pump();
		}
	}

	/// <summary>
	/// Drives modal dialogs: an action runs from a timer once a matching form is shown, inside the
	/// dialog's own message loop. A failure in it closes the dialog and is thrown again by Check.
	/// </summary>
	internal static class Modal
	{
		private static readonly List<Exception> s_errors = new List<Exception>();
		private static int s_pending;

		/// <summary>
		/// True when every action asked for has run.
		/// </summary>
		public static bool Done
		{
			get { return s_pending == 0; }
		}

		public static void When<T>(Action<T> action) where T : Form
		{
			When(delegate(Form form) { return form is T; }, delegate(Form form) { action((T)form); });
		}

		public static void When(Predicate<Form> match, Action<Form> action)
		{
			s_pending++;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (!form.Visible || !match(form))
						continue;
					timer.Dispose();
					try
					{
						action(form);
					}
					catch (Exception ex)
					{
						s_errors.Add(ex);
						Cancel(form);
					}
					s_pending--;
					return;
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Closes the dialog as its Cancel does, without a wizard's question whether to exit.
		/// </summary>
		public static void Cancel(Form form)
		{
			if (form is WizardForm)
				((WizardForm)form).ExitMessage = string.Empty;
			form.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// A message box: Mono shows it as a form of its own class.
		/// </summary>
		public static bool IsMessageBox(Form form)
		{
			return form.GetType().FullName.StartsWith(typeof(MessageBox).FullName);
		}

		/// <summary>
		/// Closes a message box and gives its text (a field of Mono's message box form).
		/// </summary>
		public static string CloseMessageBox(Form box)
		{
			string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			box.DialogResult = DialogResult.OK;
			return text;
		}

		/// <summary>
		/// Answers the next file dialog with the file: the home folder is opened from the places bar
		/// (the folder the dialog remembers may be gone, and a save dialog refuses to leave a folder
		/// that is), the file's folder is typed in the file name box and accepted, which opens it,
		/// then the file's full name.
		/// </summary>
		public static void ChooseFile(string path)
		{
			When(delegate(Form form) { return form.GetType().Name == "DialogForm"; }, delegate(Form form)
			{
				foreach (Control place in controls<Control>(form))
				{
					if (place.GetType().Name == "PopupButton" && place.Text == "Personal")
						typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(place, new object[] { EventArgs.Empty });
				}
				foreach (ComboBox box in controls<ComboBox>(form))
				{
					if (box.GetType() != typeof(ComboBox) || box.DropDownStyle != ComboBoxStyle.DropDown)
						continue;
					box.Text = System.IO.Path.GetDirectoryName(path);
					((Button)form.AcceptButton).PerformClick();
					box.Text = path;
					((Button)form.AcceptButton).PerformClick();
				}
			});
		}

		private static IEnumerable<T> controls<T>(Control root) where T : Control
		{
			foreach (Control control in root.Controls)
			{
				if (control is T)
					yield return (T)control;
				foreach (T inner in controls<T>(control))
					yield return inner;
			}
		}

		/// <summary>
		/// Runs the action, closes the first modal window it opens and gives that window's type.
		/// </summary>
		public static Type CloseFirst(Action action)
		{
			Type shown = null;
			When(delegate(Form form) { return form.Modal; }, delegate(Form form) { shown = form.GetType(); Cancel(form); });
			action();
			Ui.WaitFor(delegate { return Done; }, 10000);
			Check();
			return shown;
		}

		public static void Check()
		{
			if (s_errors.Count > 0)
			{
				Exception ex = s_errors[0];
				s_errors.Clear();
				throw new Exception("in a dialog: " + ex.Message, ex);
			}
		}
	}
}
