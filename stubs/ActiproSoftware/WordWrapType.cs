// Stand-in for the ActiproSoftware SyntaxEditor library (namespace ActiproSoftware.SyntaxEditor),
// written from the program's use of it.

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>How an editor breaks lines that are wider than its view.</summary>
	public enum WordWrapType
	{
		/// <summary>Lines are not wrapped; the view scrolls sideways.</summary>
		None,
		/// <summary>Lines are wrapped at word boundaries.</summary>
		Word,
		/// <summary>Lines are wrapped at any character.</summary>
		Character
	}
}
