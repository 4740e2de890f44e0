/*
 * Finds another application's server-group XML file through a registry value and loads its groups
 * and servers under the first root node of a TreeView. QuestCentralIsInstalled must be called
 * first, because it is the only method that sets s_pathToFile, the folder deserialize loads from.
 * The registry helpers split a full key string into a hive name and a subkey path, and map the
 * hive name to the matching Registry root key.
 */
using System;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    internal class ImportFromQuestCentral
    {
        #region private_members
                /// <summary>
                /// Full key path with the hive first; baseKey and subKey split it at the first
                /// backslash.
                /// </summary>
                static string s_registryPath="HKEY_LOCAL_MACHINE\\Software\\Quest Software\\Quest Installer\\Installations";
                static string s_value="Quest Central Installation Folder";

                /// <summary>
                /// Set only by QuestCentralIsInstalled from the registry value.
                /// </summary>
                static string s_pathToFile;
                static string s_localFilePath = "Plugins\\SQL Server\\DbAdmin\\SQLServerGroups.xml";
                static XmlDocument xmlDoc;
        #endregion

        #region constructor
                public ImportFromQuestCentral()
                {
                }
        #endregion

        #region internal_methods
                /// <summary>
                /// Returns false when the key, the value or the file is missing. GetValue throws
                /// instead when the key exists but holds no values at all.
                /// </summary>
                public static bool QuestCentralIsInstalled()
                {
                        if(!KeyExists(s_registryPath))
                                        return false;

                        object Value =GetValue(s_registryPath,s_value);
                        if(Value==null)
                                return false;

                        s_pathToFile=Value.ToString();
                        string FileName=s_pathToFile+"\\"+s_localFilePath;
                        return File.Exists(FileName);
                }

                /// <summary>
                /// Relies on an earlier successful QuestCentralIsInstalled call to have set the
                /// folder path.
                /// </summary>
                internal static void Deserialize(TreeView ServerTree)
                {
                        deserialize(ServerTree);            
                }
        #endregion

        #region private_methods
                #region registry_helper

                /// <summary>
                /// Opens the key read-only and closes it at once; only the success of opening
                /// matters.
                /// </summary>
                private static bool KeyExists(string Key)
                {
                    ConvertStringToRegistryKey(baseKey(Key));
                    RegistryKey RegKey=ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
                    
                        if(RegKey != null) 
                        {
                                RegKey.Close();
                                return true;
                        }
                        else return false;
                }

                /// <summary>
                /// Throws ApplicationException when the key cannot be opened or has no values; a
                /// name missing from a key that has other values yields null from
                /// RegistryKey.GetValue.
                /// </summary>
                private static object GetValue(string Key,string ValueName)
                {
                    RegistryKey RegKey=ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key));
                        if(RegKey ==null) throw new ApplicationException("Wrong registry key '" + Key+"'");
                        if(RegKey.ValueCount==0) throw new ApplicationException("Wrong value name '" + ValueName+"'");

                        object ToReturn =RegKey.GetValue(ValueName);
                        RegKey.Close();
                        return ToReturn;
                }

                // parse Base key from Key: for Key=HKEY_CURRENT_USER\\Sofware returns HKEY_CURRENT_USER
                private static string baseKey(string Key)
                {
                        // A key with no backslash makes IndexOf return -1, and Substring then
                        // throws ArgumentOutOfRangeException.
                        return Key.Trim().Substring(0,Key.IndexOf("\\"));
                }
                // retrun the sub registry key from Key: for Key=HKEY_CURRENT_USER\\Sofware returns Sofware
                private static string subKey(string Key)
                {
                    string baseKey=Key.Trim().Substring(0,Key.IndexOf("\\"));
                    return Key.Trim().Substring(baseKey.Length+1);  // +1 to skip "\\"

                }

                /// <summary>
                /// Matching ignores case, so "hkey_local_machine" maps to Registry.LocalMachine; an
                /// unknown hive throws ApplicationException.
                /// </summary>
                private static RegistryKey ConvertStringToRegistryKey(string BaseKey)
                {
                    RegistryKey key;
                    switch(BaseKey.ToUpper())
                    {
                        case "HKEY_CLASSES_ROOT":
                            key=Registry.ClassesRoot;
                            break;
                        case "HKEY_CURRENT_CONFIG":
                            key=Registry.CurrentConfig;
                            break;
                        case "HKEY_CURRENT_USER":
                            key=Registry.CurrentUser;
                            break;
                        case "HKEY_DYN_DATA":
                            key=Registry.DynData;
                            break;
                        case "HKEY_LOCAL_MACHINE":
                            key=Registry.LocalMachine;
                            break;
                        case "HKEY_PERFORMANCE_DATA":
                            key=Registry.PerformanceData;
                            break;
                        case "HKEY_USERS":
                            key=Registry.Users;
                            break;
                        default:
                            throw new ApplicationException("Wrong base registry key.");
                    }
                    return key;
                }

            #endregion

                private static void deserialize(TreeView ServerTree)
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.Load(s_pathToFile+"\\"+s_localFilePath);
                    XmlNode root = xmlDoc.DocumentElement;
                    // The version number is read but has no effect on the parse.
                    XmlNode Version=xmlDoc.DocumentElement.SelectSingleNode("version");
                    string VersionNumber="";

                    if(Version!=null && Version.Attributes["number"]!=null)
                        VersionNumber=Version.Attributes["number"].Value;

                    // The root gets a fixed label no matter what the file contains.
                    ServerTree.Nodes[0].Text="Quest Central";
                    // The groups element is required: if it is missing, reading ChildNodes on null
                    // throws.
                    XmlNode groups = xmlDoc.DocumentElement.SelectSingleNode("groups");
                    if (groups.ChildNodes.Count > 0)
                        deserializeHelper((BaseNode)ServerTree.Nodes[0], groups);
                }

                /// <summary>
                /// A group element becomes a group node, named when it has a name attribute, and is
                /// walked recursively; groups and servers elements are wrappers whose children
                /// attach to the current node. Servers get only a display name and no connection
                /// settings. Example: group "A" &gt; servers &gt; server "x" yields root &gt; A
                /// &gt; x.
                /// </summary>
                private static void deserializeHelper(BaseNode serverNode, XmlNode parentNode)
                {

                        foreach(XmlNode childNode in parentNode.ChildNodes)
                        {
                                ServerGroupNode group;
                                ServerNode node;
                                if(childNode.Name == "group")
                                {
                                  group = new ServerGroupNode();
                                  group.InernalNewNode = false;
                                  if(childNode.Attributes["name"]!=null)
                                        group.Text=childNode.Attributes["name"].Value;
                                  serverNode.AddChild(group);
                                  deserializeHelper(group, childNode);
                                }
                                else if(childNode.Name=="groups") 
                                {
                                        // explore all groups
                                        deserializeHelper(serverNode, childNode);
                                }
                                else if(childNode.Name=="servers") 
                                {
                                        // explore all servers
                                        deserializeHelper(serverNode, childNode);
                                }
                                else if(childNode.Name=="server") 
                                {
                                        // add a single server
                                        node = new ServerNode();
                                        node.InernalNewNode = false;
                                        if(childNode.Attributes["name"]!=null)
                                                node.Text=childNode.Attributes["name"].Value;
                                        serverNode.AddChild(node);
                                }
                        }

                }
        #endregion

    }
}
