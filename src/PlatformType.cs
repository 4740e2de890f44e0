namespace Quest.LogReader.SqlServer
{
	/// <summary>
	/// Summary description for PlatformType.
	/// </summary>
	internal enum PlatformType {
		/// <summary>
		/// Values are explicit, 0 to 2.
		/// </summary>
		X86 = 0x00,
		X64 = 0x01,
		IA64= 0x02
	}
}
