using System;

namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	//
	// обработчик простых событий (с параметрами)
	//
	[Serializable]
	public delegate void EventHandlerAdv(object sender, EventArgsAdv e);
}
