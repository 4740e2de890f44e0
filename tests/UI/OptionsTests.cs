/*
 * Tests how Settings keeps options: OK in OptionsForm writes them to the current user's registry
 * key for the application and raises OptionsChanged once, and with UseExternalOptions set, loading
 * and saving go only through the host's OnOptionsLoad and OnOptionsSave handlers. Each test takes
 * the options list first and puts it back in its finally block, so later tests see the original
 * options.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Microsoft.Win32;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Xunit;

namespace Quest.LogReader.SqlServer.Tests.UI
{
	// The Options dialog stores the options in the registry and tells the modes.
	public class OptionsTests
	{
		[Fact]
		public void OptionsDialogStoresOptionsAndRaisesOptionsChanged()
		{
			// Loading first makes the snapshot below hold the stored values rather than defaults.
			Settings.LoadOptions();
			NameValueCollection before = Settings.GetOptionsList();
			int changed = 0;
			EventHandler listener = delegate { changed++; };
			Settings.OptionsChanged += listener;
			try
			{
				using (OptionsForm form = new OptionsForm())
				{
					form.Show();
					Ui.Find<CheckBox>(form, "m_checkAutoCheck").Checked = true;
					Ui.Find<NumericUpDown>(form, "m_numSec").Value = 42;
					// Reading the full log is stored as a SearchDepth of "0".
					Ui.Find<RadioButton>(form, "m_radioReadFull").Checked = true;
					Ui.Find<Button>(form, "m_btnOK").PerformClick();
					Assert.Equal(DialogResult.OK, form.DialogResult);
				}
				Assert.Equal(1, changed);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Quest Software\" + Settings.AppName))
				{
					Assert.Equal("42", key.GetValue("RefreshInterval"));
					Assert.Equal("0", key.GetValue("SearchDepth"));
				}

				// Unchecking the automatic check stores "off" (-1), and the next dialog shows it.
				using (OptionsForm form = new OptionsForm())
				{
					form.Show();
					Ui.Find<CheckBox>(form, "m_checkAutoCheck").Checked = false;
					Ui.Find<Button>(form, "m_btnOK").PerformClick();
				}
				// The 7 seconds do not survive: after the next form, RefreshInterval reads
				// TimeSpan.Zero, the switched-off interval stored above.
				Settings.RefreshInterval = TimeSpan.FromSeconds(7);
				using (OptionsForm form = new OptionsForm())
				{
					Assert.False(Ui.Find<CheckBox>(form, "m_checkAutoCheck").Checked);
					// With the automatic check off, the seconds box is disabled.
					Assert.False(Ui.Find<NumericUpDown>(form, "m_numSec").Enabled);
					Assert.True(Ui.Find<RadioButton>(form, "m_radioReadFull").Checked);
				}
				Assert.Equal(TimeSpan.Zero, Settings.RefreshInterval);
			}
			finally
			{
				Settings.OptionsChanged -= listener;
				Settings.SetOptionsList(before);
				Settings.SaveOptions();
			}
		}

		// A host that keeps the options itself gets them through its handlers; without a handler nothing is loaded or stored.
		[Fact]
		public void ExternalOptionsGoThroughTheHostHandlers()
		{
			NameValueCollection before = Settings.GetOptionsList();
			NameValueCollection saved = null;
			Settings.OptionsSaver save = delegate(NameValueCollection options) { saved = options; return true; };
			Settings.OptionsSaver load = delegate(NameValueCollection options) { options["SearchDepth"] = "1234"; return true; };
			Settings.UseExternalOptions = true;
			try
			{
				// With external options and no handler attached, both calls return false.
				Assert.False(Settings.LoadOptions());
				Assert.False(Settings.SaveOptions());
				Settings.OnOptionsLoad += load;
				Settings.OnOptionsSave += save;
				Assert.True(Settings.LoadOptions());
				// The load handler's string "1234" comes back as the integer SearchDepth.
				Assert.Equal(1234, Settings.SearchDepth);
				Assert.True(Settings.SaveOptions());
				Assert.Equal("1234", saved["SearchDepth"]);
			}
			finally
			{
				Settings.OnOptionsLoad -= load;
				Settings.OnOptionsSave -= save;
				Settings.UseExternalOptions = false;
				Settings.SetOptionsList(before);
			}
		}
	}
}
