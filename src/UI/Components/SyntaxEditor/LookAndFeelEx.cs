using System;
using Microsoft.Win32;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// Tells forms when the look of the desktop (colours, visual style) has changed, so that they
	/// can restyle themselves.
	/// </summary>
	public class LookAndFeelEx
	{
		private static readonly LookAndFeelEx s_instance = new LookAndFeelEx();

		public event EventHandler StyleChanged;

		private LookAndFeelEx()
		{
			SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(systemEvents_UserPreferenceChanged);
		}

		public static LookAndFeelEx Instance
		{
			get { return s_instance; }
		}

		private void systemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
		{
			if ((e.Category == UserPreferenceCategory.Color || e.Category == UserPreferenceCategory.VisualStyle) && StyleChanged != null)
				StyleChanged(this, EventArgs.Empty);
		}
	}
}
