namespace Quest.LogReader.SqlServer.UI.Components.SyntaxEditor
{
	/// <summary>
	/// Marks a container of two documents that are compared (base of ICNSComparedDocs).
	/// </summary>
	public interface IComparedDocsSE
	{
	}

	/// <summary>
	/// The set of offset blocks of one document; owner of each ICNSOffsetBlock.
	/// </summary>
	public interface ICNSOffsetBlocks
	{
	}
}
