// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.Text), written from the program's use of it.
namespace DevExpress.XtraEditors.Text
{
	/// <summary>
	/// Input mask of an editor. The stand-in editors take EditMask as the .NET date/time pattern of
	/// date and time editors; with UseMaskAsDisplayFormat it is also the display pattern.
	/// </summary>
	public class MaskProperties
	{
		public string EditMask { get; set; }
		public bool UseMaskAsDisplayFormat { get; set; }
	}
}
