/*
 * Exposes a set of pages and which page index is active.
 */
namespace Quest.LogReader.SqlServer.PL
{
	public interface ILRPagedCollection
	{
		ILRPage[] Pages      {get;}
		int ActivePageIndex  {get;set;}
	}
}
