using System;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// Arguments of EventHandlerAdv events.
	/// </summary>
	[Serializable]
	public class EventArgsAdv : EventArgs
	{
	}
}
