namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// ICNSOffsetBlock extends this, so every block carries Name, Filled and Refresh.
	/// </summary>
	public interface ICNSNamedObject
	{
		//
		// имя объекта
		//
		string Name {get; set;}
		//
		// ФИО объекта
		//
		string FriendlyName {get;}
		//
		// объект считается созданным?
		//
		bool Filled {get; set;}
		//
		// обновить объект
		//
		void Refresh();
	}
}
