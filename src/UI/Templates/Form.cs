/*
 * Sets the default font on a form, then walks every nested control and applies
 * UserControl.SetDefaults to each user control.
 */
using System;

namespace Quest.LogReader.SqlServer.UI.Templates
{
	public abstract class Form
	{
		public static void SetDefaults(System.Windows.Forms.Form form)
		{
			try
			{
				// The form gets its font first and the walk goes parent before child, so each user
				// control copies a font already set. Any exception stops the walk and is only
				// logged.
				form.Font = Settings.ColorSchema.FontDefault;

				SetUserControlsDefaults(form);
			}
			catch (Exception ex)
			{
    			Settings.WriteLog(ex, false);
			    }
		}

		public static void SetUserControlsDefaults(System.Windows.Forms.Control control)
		{
			foreach (System.Windows.Forms.Control item in control.Controls)
			{
				if (item is System.Windows.Forms.UserControl)
				{
					UserControl.SetDefaults(item as System.Windows.Forms.UserControl);
				}
				SetUserControlsDefaults(item);
			}
		}
	}
}
