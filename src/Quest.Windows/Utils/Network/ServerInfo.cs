using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Quest.Windows.Utils.Network
{
	/// <summary>
	/// Operating system of a network host (platform id as in SERVER_INFO_101: 500 for
	/// Windows NT, 0 when unknown), and the server groups and servers registered for
	/// SQL Server Enterprise Manager in the current user's registry.
	/// </summary>
	public class ServerInfo
	{
		private const string RegisteredServersKey = @"Software\Microsoft\MSSQLServer\SQLEW\Registered Servers X";
		private const int MajorVersionMask = 0x0F;

		private int m_platformId;
		private int m_versionMajor;
		private int m_versionMinor;
		private string m_comment = string.Empty;

		private ServerInfo()
		{
		}

		public int PlatformId
		{
			get { return m_platformId; }
		}

		public int VersionMajor
		{
			get { return m_versionMajor; }
		}

		public int VersionMinor
		{
			get { return m_versionMinor; }
		}

		/// <summary>
		/// Description the host's server service publishes; empty if none is known.
		/// </summary>
		public string Comment
		{
			get { return m_comment; }
		}

		/// <summary>
		/// On Windows asks the host's server service (NetServerGetInfo, level 101) and throws
		/// Win32Exception if it does not answer. Elsewhere only the local machine (its name, localhost
		/// or 127.0.0.1) is known, its version and description from Environment.OSVersion, and null is
		/// returned for any other host.
		/// </summary>
		public static ServerInfo GetServerInfo(string serverName)
		{
			ServerInfo info = new ServerInfo();
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				IntPtr buffer;
				int error = NetServerGetInfo(serverName.StartsWith(@"\\") ? serverName : @"\\" + serverName, 101, out buffer);
				if (error != 0)
					throw new Win32Exception(error);
				try
				{
					SERVER_INFO_101 data = (SERVER_INFO_101)Marshal.PtrToStructure(buffer, typeof(SERVER_INFO_101));
					info.m_platformId = data.PlatformId;
					info.m_versionMajor = data.VersionMajor & MajorVersionMask;
					info.m_versionMinor = data.VersionMinor;
					info.m_comment = data.Comment == null ? string.Empty : data.Comment;
				}
				finally
				{
					NetApiBufferFree(buffer);
				}
				return info;
			}
			if (string.Compare(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) != 0
				&& string.Compare(serverName, "localhost", StringComparison.OrdinalIgnoreCase) != 0 && serverName != "127.0.0.1")
				return null;
			info.m_versionMajor = Environment.OSVersion.Version.Major;
			info.m_versionMinor = Environment.OSVersion.Version.Minor;
			info.m_comment = Environment.OSVersion.VersionString;
			return info;
		}

		/// <summary>
		/// Names of the top-level server groups.
		/// </summary>
		public static string[] GetRegisteredGroups()
		{
			return GetRegisteredGroups(string.Empty);
		}

		/// <summary>
		/// Names of the subgroups of a group; groupPath joins nested group names with '\'.
		/// </summary>
		public static string[] GetRegisteredGroups(string groupPath)
		{
			using (RegistryKey key = openGroup(groupPath))
			{
				return key == null ? new string[0] : key.GetSubKeyNames();
			}
		}

		/// <summary>
		/// Names of the servers registered in a group; groupPath joins nested group names with '\'.
		/// </summary>
		public static string[] GetRegisteredServers(string groupPath)
		{
			List<string> servers = new List<string>();
			using (RegistryKey key = openGroup(groupPath))
			{
				if (key != null)
				{
					foreach (string name in key.GetValueNames())
					{
						if (name.Length > 0)
							servers.Add(name);
					}
				}
			}
			return servers.ToArray();
		}

		private static RegistryKey openGroup(string groupPath)
		{
			return Registry.CurrentUser.OpenSubKey(groupPath.Length == 0 ? RegisteredServersKey : RegisteredServersKey + @"\" + groupPath);
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SERVER_INFO_101
		{
			public int PlatformId;
			public string Name;
			public int VersionMajor;
			public int VersionMinor;
			public int Type;
			public string Comment;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetServerGetInfo(string serverName, int level, out IntPtr buffer);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);
	}
}
