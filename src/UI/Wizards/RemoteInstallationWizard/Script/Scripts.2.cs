#region Using directives
#endregion

namespace Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard.Script
{
	using rm = System.Resources.ResourceManager;
	
	public sealed class Scripts
	{	
		/// <summary>
		/// Created once per process from the wizard assembly, and shared by every caller.
		/// </summary>
		private static rm resourceManager = new rm("Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard.Script.Scripts", Settings.DefWizardAssembly);
		
		/// <summary>
		/// Falls back to the application strings when the resource set can't be opened, so a script
		/// may still be found there.
		/// </summary>
		public static string GetScript( string name )
		{
			try 
			{
				return resourceManager.GetString( name );
			}
			catch ( System.Resources.MissingManifestResourceException )
			{
				// if application run as Component 'Microsoft.NET Framework COM+ Support' we cann't open resources
				return Settings.GetString(name);
			}
		}
	}
}
