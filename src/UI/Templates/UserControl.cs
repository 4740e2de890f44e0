/*
 * Gives a user control its parent's font, or the default from Settings when it has no parent.
 * Exceptions are logged, not rethrown.
 */
using System;

namespace Quest.LogReader.SqlServer.UI.Templates
{
	public abstract class UserControl
	{
		public static void SetDefaults(System.Windows.Forms.UserControl control)
		{
			try
			{
				if (control.Parent != null)
				{
					control.Font = control.Parent.Font;
				}
				else
				{
					control.Font = Settings.ColorSchema.FontDefault;
				}
			}
			catch (Exception ex)
			{
				Settings.WriteLog(ex, false);
			    }
		}
	}
}
