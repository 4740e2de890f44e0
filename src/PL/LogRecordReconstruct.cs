namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Reconstruction states as the wrappers name them.
	/// </summary>
	public static class LogRecordReconstruct
	{
		public const ReconstructState DidntTry = ReconstructState.NotReconstructed;
	}
}
