namespace Quest.LogReader.SqlServer.UI.Modes
{
	public sealed class Constants
	{
		private Constants()
		{
		}

		/// <summary>
		/// Indexes of mode images in the menu image list.
		/// </summary>
		public enum ModeImageID
		{
			/// <summary>
			/// The plain page image that the other task pages use.
			/// </summary>
			ConfigTasks = 10
		}
	}
}
