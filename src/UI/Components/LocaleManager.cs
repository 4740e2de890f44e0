using System;
using System.Resources;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Gives the resources of a form, control or report class.
	/// </summary>
	public static class LocaleManager
	{
		/// <summary>
		/// Returns the manager of the resources embedded for the type, looked up by the type's
		/// full name in its own assembly.
		/// </summary>
		public static ResourceManager GetResources(Type type)
		{
			return new ResourceManager(type);
		}
	}
}
