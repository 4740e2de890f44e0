/*
 * Contract for one view mode of the log reader interface: it describes itself by name, caption,
 * image and help page, shows or hides its control, is fed data through ResetData and AppendData,
 * tracks an active record and tree node, and runs or validates ActionCode commands, with printing
 * and export besides.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Summary description for IModeHandler.
	/// </summary>
	public interface IModeHandler
	{
		string ModeName {get;}
		string ModeCaption {get;}
		string ModeDescription {get;}
		int    ModeImageIndex {get;}

		string ModeHelpPage {get;}


		bool ConnectionNeed {get;}

		bool HasFilter {get;}
		bool ShowFilter {get;set;}

		bool HasGrouping {get;}
		bool ShowGrouping {get;set;}
		
		bool CanFindText {get;}

		bool IsBeginGroup {get;}

		bool CanExport {get;}

		event EventHandler ActionsChanged;

		void ShowControl();
		bool HideControl();

		/// <summary>
		/// Receives the reader together with why data is being reset: Open, Close, Refresh or
		/// Dispose.
		/// </summary>
		void ResetData(LogReaderSQL reader, ResetDataReason reason);

		void AppendData(long startIndex);

		void SuspendControl();
		void ResumeControl();

		bool SetActiveRecord(LogRecord record);

		void SaveVision();
		void LoadVision();

		void ChangeNode(TreeNode node);

		bool ExecuteAction(ActionCode action);

		bool ValidateAction(ActionCode action);

		LogRecord[] GetVisibleRecords();

		GridControl GetActiveGrid();

		void Print();

		void Export(SqlServer.PL.Export.Exporter exporter, DatabaseReader.SqlServer.PL.ICallbackHandler callback);
	}
}
