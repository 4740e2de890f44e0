namespace Quest.LogReader.SqlServer.RegistryHelper
{
	#region Using directives.

	using System;
	using Microsoft.Win32;

	using Quest.LogReader.SqlServer;

	#endregion Using directives.

	/// <summary>
	/// Static helpers that address a registry key by a full path whose first segment names a root
	/// hive, e.g. "HKEY_CURRENT_USER\Software\App".
	/// </summary>
	internal class RegistryHelper
	{
		//Constructor
        public RegistryHelper()
        {}

		/// <summary>
		/// Gets the specified value from windows registry
		/// </summary>
		/// <param name="Key">Registry Key</param>
		/// <param name="ValueName">Value needed</param>
		/// <returns>Value if any else null</returns>
		static public object GetValue(string Key, string ValueName) 
		{

			// A missing key throws ApplicationException rather than returning null.
			RegistryKey rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key));
            if (rSubKey == null)
            {
                throw new ApplicationException(Settings.GetString("Error_WrongRegKey", Key));
            }
			// A key that holds no values yields null without looking up the name.
			if (rSubKey.ValueCount == 0) 
			{
				return null;
			}
            // Null when the named value is absent.
            object result = rSubKey.GetValue(ValueName);
			rSubKey.Close();
            return result;

		}

		/// <summary>
		/// Sets the given value for a value reference on windows registry
		/// </summary>
		/// <param name="Key">Registry Key</param>
		/// <param name="ValueName">Value Name</param>
		/// <param name="Value">Registry value</param>
		/// <param name="CreateKey">True if the key should be created if not found</param>
		static public void SetValue(string Key, string ValueName, object Value, bool CreateKey) 
		{
			RegistryKey rKey = ConvertStringToRegistryKey(baseKey(Key));
			// Opened writable because SetValue below needs write access.
			RegistryKey rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), true);
			if( rSubKey == null )
			{
				if ( CreateKey ) 
				{
					// CreateSubKey creates every missing level of the path before the key is
					// reopened writable.
					rKey.CreateSubKey(subKey(Key));
					rKey.Close();
					rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), true);
				}
			}
			rSubKey.SetValue(ValueName, Value);
			rSubKey.Close();
		}

		/// <summary>
		/// Sets the given value for a value reference on windows registry
		/// </summary>
		/// <param name="Key">Registry Key</param>
		/// <param name="ValueName">Value Name</param>
		/// <param name="Value">Registry value</param>
		static public void SetValue(string Key, string ValueName, object Value) 
		{
			// Without CreateKey, the key must already exist.
			SetValue(Key, ValueName, Value, false);
		}

		/// <summary>
		/// Creates the Key if not present
		/// </summary>
		/// <param name="Key">Registry Key</param>
		static public void CreateKey(string Key) 
		{
			RegistryKey rKey = ConvertStringToRegistryKey(baseKey(Key));
			// Creates every missing level and leaves existing levels and their contents as they
			// are.
			rKey.CreateSubKey(subKey(Key));
		}

		/// <summary>
		/// Deletes the Key if present
		/// Deletes the sub-key tree also if IsDeleteSubTree = true
		/// </summary>
		/// <param name="Key">Registry Key</param>
		/// <param name="IsDeleteSubTree">True = delete every sub-key</param>
		static public void DeleteKey(string Key, bool IsDeleteSubTree) 
		{
			RegistryKey rKey = ConvertStringToRegistryKey(baseKey(Key));
			if (IsDeleteSubTree) 
			{
				// DeleteSubKeyTree removes the key with all its descendants; DeleteSubKey throws
				// if the key still has subkeys.
				rKey.DeleteSubKeyTree(subKey(Key));
			} 
			else 
			{
				rKey.DeleteSubKey(subKey(Key));
			}
			rKey.Close();
		}

		/// <summary>
		/// Deletes the specified value of a given key
		/// </summary>
		/// <param name="Key">Registry Key</param>
		/// <param name="ValueName">Value Name to be deleted</param>
		static public void DeleteValue(string Key, string ValueName) 
		{
			RegistryKey rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), true);
			rSubKey.DeleteValue(ValueName);
			rSubKey.Close();
		}

		/// <summary>
		/// Clears all the value and references of a given key
		/// </summary>
		/// <param name="Key">Registry Key</param>
		static public void ClearKey(string Key) 
		{
			// Subkeys go first, then values; the key itself stays. Names are read in full before
			// anything is deleted.
			string[]  SubKeyNames = GetSubKeyNames(Key);
			foreach (string SubKeyName in SubKeyNames) 
			{
				// Each child is deleted by its full path, e.g. "HKEY_CURRENT_USER\Software\App"
				// plus "\Cache".
				DeleteKey(Key + '\\' + SubKeyName, true);
			}
			string[] ValueNames = GetValueNames(Key);
			foreach (string ValueName in ValueNames) 
			{
				DeleteValue(Key, ValueName);
			}
		}

		/// <summary>
		/// Ensures that the given registry key exists
		/// </summary>
		/// <param name="Key">RegistryKey</param>
		/// <returns>true if the Key is there, else false</returns>
		static public bool KeyExists(string Key) 
		{
			// Opened read-only; only existence matters, and the handle is closed at once.
			RegistryKey rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
			if( rSubKey != null ) 
			{
				rSubKey.Close();
				return (true);
			} 
			return (false);
		}

		/// <summary>
		/// Retrieves all the subkeys of a given registry key
		/// </summary>
		/// <param name="Key">Registry Key</param>
		/// <returns>Array of Subkey names</returns>
		static public string[] GetSubKeyNames(string Key) 
		{
			// The key must already exist.
			RegistryKey rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
			string[] SubKeyNames = rSubKey.GetSubKeyNames();
			rSubKey.Close();
			return (SubKeyNames);
		}

		/// <summary>
		/// Retrieves all the Value types of a given registry key
		/// </summary>
		/// <param name="Key">Registry key</param>
		/// <returns>Array of value names</returns>
		static public string[] GetValueNames(string Key) 
		{
			RegistryKey rSubKey = ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
			string[] ValueNames = rSubKey.GetValueNames();
			rSubKey.Close();
			return (ValueNames);
		}

		/// <summary>
		/// Find the base key of a key.
		/// </summary>
		/// <param name="Key">A valid registry key</param>
		/// <returns>The Base key value</returns>
		static private string baseKey(string Key) 
		{
			// Text before the first backslash, e.g. "HKEY_LOCAL_MACHINE\Software\X" gives
			// "HKEY_LOCAL_MACHINE". With no backslash, IndexOf returns -1 and Substring throws.
			return (Key.Trim().Substring(0, Key.IndexOf("\\")));
		}

		/// <summary>
		/// Find the sub-key of the given key
		/// </summary>
		/// <param name="Key">A valid registry key</param>
		/// <returns>Sub-key string</returns>
		static private string subKey(string Key) 
		{
			string BaseKey = Key.Trim().Substring(0, Key.IndexOf("\\"));
			// Everything after the first backslash, e.g. "Software\X"; the +1 skips the separator.
			return (Key.Trim().Substring(BaseKey.Length+1));
		}

		/// <summary>
		/// Converts A given string to registry key
		/// </summary>
		/// <param name="BaseKey">Base key</param>
		/// <returns>Registry key</returns>
		static private RegistryKey ConvertStringToRegistryKey(string BaseKey) 
		{
			RegistryKey Result;
			// Matching is case-insensitive through ToUpper, so "hkey_users" maps to
			// Registry.Users; short forms such as "HKLM" fall to default and throw.
			switch (BaseKey.ToUpper()) 
			{
				case "HKEY_CLASSES_ROOT" : Result = Registry.ClassesRoot;
					break;
				case "HKEY_CURRENT_CONFIG" : Result = Registry.CurrentConfig;
					break;
				case "HKEY_CURRENT_USER" : Result = Registry.CurrentUser;
					break;
				case "HKEY_DYN_DATA" : Result = Registry.DynData;
					break;
				case "HKEY_LOCAL_MACHINE" : Result = Registry.LocalMachine;
					break;
				case "HKEY_PERFORMANCE_DATA" : Result = Registry.PerformanceData;
					break;
				case "HKEY_USERS" : Result = Registry.Users;
					break;
				default : throw (new ApplicationException(Settings.GetString("Error_WrongRegKey", BaseKey)));
			}
			return (Result);
		}

	}
}
