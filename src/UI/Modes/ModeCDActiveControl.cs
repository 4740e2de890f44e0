namespace Quest.LogReader.SqlServer.UI.Modes
{
	/// <summary>
	/// The single root mode of MainContainerControlForCD: the log pages of ModeLSActiveControl,
	/// with ModeCDWelcomeControl shown in its place while no log is open.
	/// </summary>
	public class ModeCDActiveControl : ModeLSActiveControl
	{
		public ModeCDActiveControl()
		{
			Name = "ModeCDActiveControl";
		}
	}
}
