/*
 * Lists the commands the user interface can route to a mode: checking and reconstructing records,
 * moving through operations and transactions, filtering and searching, managing servers, groups
 * and favourites, tracing, and printing, help and export.
 */
namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Summary description for ACTION_CODE.
	/// </summary>
	public enum ActionCode
	{
		/// <summary>
		/// Values are implicit, starting at zero with None, so inserting a member shifts the number
		/// of every member after it.
		/// </summary>
		None			 ,
		Check            ,
		Uncheck          ,
		CheckAll         ,
		UncheckAll       ,
		Reconstruct      ,
		ReconstructAll   ,
		RestoreTable     ,
		GoNextChange     ,
		GoPrevChange     ,
		FilterTable      ,
		FilterRowChanges ,
		FilterTransaction,
		FindInFullLog    ,
		FindTextStart    ,
		FindTextStop     ,
		RollbackTransaction,
		GoNextOperation  ,
		GoPrevOperation  ,
		GoPrevPageLSN    ,
		GoBegTransaction ,
		GoEndTransaction ,
		GoNextTransaction,
		GoPrevTransaction,
		RefreshLog       ,
		CloseLog         ,
		ReadLog          ,
		UndoRedo,
		CreateTableView,
		AgentInstall,
		AgentUninstall,
		AgentReinstall,
		ServerConnect     	,
		ServerDisconnect	,
		ServerRefresh		,
		ServerCreate		,
		ServerDelete		,
		ServerEdit      	,
		ServerStop        	,
		ServerRun           ,
		ServerPause       	,				
		GroupCreate       	,
		GroupDelete         ,
		GroupRename			,
		GroupImport			, 
		GroupExport			,
		FavoriteAdd			,
		FavoriteDelete		,
		FavoriteRename		,
		TraceStart			,
		TraceStop			,
		ShowProperties      ,
		ShowAbout			,
		ShowHelp			,
		Print				,
		ExportTo
	}
}
