namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A source of pages: a set of data files, a backup, a live server or a page image rebuilt
	/// from the log. Returns null for a page it cannot supply.
	/// </summary>
	public interface IPageReader
	{
		Page GetPage(PAGE_ID pageId);
	}

	/// <summary>
	/// A source of single rows by page and slot (text/image nodes, forwarded rows).
	/// </summary>
	public interface IRowReader
	{
		PageRow GetRow(RECORD_ID recordId);
	}

	/// <summary>
	/// A whole database seen through its pages: boot page information and the system base
	/// tables. Readers derived from <see cref="PagedDatabaseReader"/> also serve rows (IRowReader).
	/// </summary>
	public interface IDatabaseReader : IPageReader
	{
		bool IsOpen { get; }

		void Close();

		DatabaseInfo GetDatabaseInfo();

		/// <summary>
		/// Opens the rows of a system base table (object ids as in SystemTableID or
		/// SystemTableSQL2000), with its columns named as in the catalog.
		/// </summary>
		ITableDataReader OpenReader(int objectId);
	}

	/// <summary>
	/// Forward-only reader over the rows of one table.
	/// </summary>
	public interface ITableDataReader
	{
		Table Table { get; }

		TableRow CurrentRow { get; }

		bool Read();

		void Close();
	}

	/// <summary>
	/// Progress of a job made of named steps.
	/// </summary>
	public interface IProgressHandler
	{
		void InitSteps(string[] stepNames);

		void StartStep(int stepIndex, string stepName);

		/// <summary>
		/// Progress of the current step in percent.
		/// </summary>
		void ProgressStep(int percent);

		void FinishStep();
	}

	/// <summary>
	/// Progress, cancellation and questions from a long job to its user. The steps can be
	/// named in the call itself.
	/// </summary>
	public interface ICallbackHandler : IProgressHandler
	{
		new void InitSteps(params string[] stepNames);

		bool IsCanceled { get; }

		/// <summary>
		/// Asks whether to go on after a problem of the given kind; false stops the job.
		/// </summary>
		bool QueryContinue(string type, bool repeat, string message);

		/// <summary>
		/// Asks whether more data (e.g. backups) may be loaded to find a missing page.
		/// </summary>
		bool QueryData();

		/// <summary>
		/// Asks for the password of target (e.g. a backup file); false when refused.
		/// </summary>
		bool QueryPassword(object target, out string password);

		void ShowWarning(string message);
	}

	/// <summary>
	/// An object (e.g. a stream) that reports to a callback handler it holds.
	/// </summary>
	public interface ICallbackSupport
	{
		ICallbackHandler Callback { get; set; }
	}
}
