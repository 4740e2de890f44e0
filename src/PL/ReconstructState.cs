namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ReconstructState.
	/// </summary>
	public enum ReconstructState
	{
		/// <summary>
		/// NotReconstructed is 0, so a fresh value starts there.
		/// </summary>
		NotReconstructed,
		UnderReconstruction,
		Reconstructed,
		NotReconstruable,
		/// <summary>
		/// Names the modes use for a record not tried yet.
		/// </summary>
		None = NotReconstructed,
		Unknown = NotReconstructed,
		CanReconstruct = NotReconstructed,
		Reconstruct = NotReconstructed
	}
}
