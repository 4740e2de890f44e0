/*
 * Reads a resource embedded in the executing assembly and returns it decoded as UTF-8.
 */
using System;
using System.IO;
using System.Reflection;

namespace Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard.Script
{
	abstract class Scripts
	{
		public static string GetScript(string name)
		{
			string script			= string.Empty;
			// name is appended to the namespace from Settings and this folder's path, so it must
			// match the embedded file name exactly.
			string resName			= Settings.DefaultNamespace + ".UI.Wizards.RemoteInstallationWizard.Script." + name;

			Stream reader			= Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);

			if (reader == null)
			{
				// A missing resource raises a plain Exception with a localized message.
				throw new Exception(Settings.GetString("Error_ResourceNotFound"));
			}
			byte[] bytes = new byte[reader.Length];
			reader.Read(bytes, 0, (int)reader.Length);
			script = System.Text.Encoding.UTF8.GetString(bytes);
			reader.Close();

			return script;
		}

	}
}
