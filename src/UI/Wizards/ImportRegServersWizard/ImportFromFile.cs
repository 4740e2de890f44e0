/*
 * Fills the first root node of a TreeView from a server-registration XML file. The public
 * Deserialize stores the path and tree in static fields and then picks between two layouts. If the
 * root element matches a fixed name, ignoring case, the file goes to DeserializeToadStructure;
 * otherwise it must contain Hierarchy/Platform elements, which DeserialHepler walks recursively.
 * Every imported node has InernalNewNode set to false, and a missing file leaves the tree
 * untouched.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

using Quest.Windows.Utils;
using Quest.LogReader.SqlServer.Wrappers;


namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
        internal class ImportFromFile
        {
            #region private_members
                /// <summary>
                /// Shared by every method here; DeserializeToadStructure is internal and reads it
                /// too, so calling that method directly needs an earlier Deserialize call to have
                /// set this field.
                /// </summary>
                static TreeView s_ServerList;
                static string m_filePath;
                static XmlDocument xmlDoc = new XmlDocument();
            #endregion

            #region constructor
            public ImportFromFile()
            {
            }
            #endregion

            #region internal_methods
                /// <summary>
                /// Entry point: the static fields are set before parsing, so only one import can
                /// use them at a time.
                /// </summary>
                internal static void Deserialize(string FilePath, TreeView ServerTree)
                {
                    m_filePath = FilePath;
                    s_ServerList = ServerTree;
                    Deserialize(m_filePath);            
                }
            #endregion

            #region private_methods
            private static void Deserialize(string Path)
            {

                //load the file return if the file does not exist
                if (!File.Exists(Path)) return;
                // Each call replaces the previous document.
                xmlDoc = new XmlDocument();
                xmlDoc.Load(Path);

                //checks if this is tsdm
                XmlNode root = xmlDoc.DocumentElement;
                // Uppercasing both sides makes the match ignore case; the file is then loaded a
                // second time by the other parser.
                if ( root.Name.ToUpper() == "ToadStudio".ToUpper())
                {
                    DeserializeToadStructure( Path);
                    return;
                }

                // Labels the root from the AppName attribute, or from a fixed text when the
                // attribute is absent.
                if (root.Attributes["AppName"] != null)
                    s_ServerList.Nodes[0].Text = root.Attributes["AppName"].Value;
                else
                    s_ServerList.Nodes[0].Text = "Microsoft SQL Servers";

                XmlNode Hierarchy = xmlDoc.DocumentElement.SelectSingleNode("Hierarchy");
                // A missing Hierarchy element raises ArgumentException with localized text; an
                // empty one returns after only relabelling the root.
                if (Hierarchy == null) throw new ArgumentException(Settings.GetString("UnknownFileFormat"));
                if (Hierarchy.ChildNodes.Count < 1) return;

                XmlNode sqlplatform = null;
                // If several Platform elements match, the last one wins.
                foreach( XmlNode node in Hierarchy.ChildNodes)
                {
                    if (node.Name == "Platform" && node.Attributes["Name"].Value == "Microsoft SQL Servers")
                        sqlplatform = node;
                }
                // Both exceptions are thrown before the root's children are cleared, so a rejected
                // file leaves the previous nodes in place and changes only the root label.
                if ( sqlplatform == null)
                {
                    throw new ApplicationException( "Microsoft SQL Servers nodes were not found.");
                }

                //start import
                s_ServerList.Nodes[0].Nodes.Clear();
                DeserialHepler((BaseNode)s_ServerList.Nodes[0], sqlplatform);
                s_ServerList.Nodes[0].Expand();
            }

            /// <summary>
            /// Element names are compared in lowercase. A servergroup element becomes a group node
            /// and is walked recursively, a servers element is only a wrapper whose children go
            /// straight under the current node, and other elements are skipped. Example:
            /// ServerGroup "A" &gt; Servers &gt; Server "x" yields root &gt; A &gt; x.
            /// </summary>
            private static void DeserialHepler(BaseNode node, XmlNode xmlNode)
            {
                int count = xmlNode.ChildNodes.Count;
                BaseNode newNode;
                foreach(XmlNode RootNode in xmlNode.ChildNodes)
                {
                    newNode = null;
                    if ( RootNode.Name.ToLower() == "servergroup")
                    {
                        newNode = new ServerGroupNode();
                        newNode.Text = RootNode.Attributes["Name"].Value;
                        if (RootNode.HasChildNodes)
                            DeserialHepler(newNode, RootNode);
                    }
                    else if (RootNode.Name.ToLower() == "servers")
                    {
                        if (RootNode.HasChildNodes)
                            DeserialHepler(node, RootNode);
                        continue;
                    }
                    else if (RootNode.Name.ToLower() == "server" )
                    {
                        // Both the node text and the connection's server name come from the Name
                        // attribute.
                        newNode = new ServerNode();
                        newNode.Text = RootNode.Attributes["Name"].Value;
                        ((ServerNode)newNode).ConnectionParams.Server = RootNode.Attributes["Name"].Value;
                        // Each connection attribute is optional. The password passes through
                        // StringFormatter.UnFormatString, and WinAuth goes through bool.Parse, so
                        // any value other than true or false (in any case) throws FormatException.
                        if (RootNode.Attributes["Password"] != null)
                            ((ServerNode)newNode).ConnectionParams.Password = StringFormatter.UnFormatString(RootNode.Attributes["Password"].Value);
                        if (RootNode.Attributes["WinAuth"] != null)
                            ((ServerNode)newNode).ConnectionParams.NTAuth = bool.Parse(RootNode.Attributes["WinAuth"].Value);
                        if (RootNode.Attributes["Login"] != null)
                            ((ServerNode)newNode).ConnectionParams.Login = RootNode.Attributes["Login"].Value;
                    }
                    else
                        continue;
                    newNode.InernalNewNode = false;
                    node.Nodes.Add(newNode);
                }
            }

            /// <summary>
            /// Reads the second layout: the root is labelled with the root element's own name, and
            /// the last DbPlatform whose name is "SQL Server" is used. Its Connections become
            /// direct children of the root, and then Groups are parsed recursively.
            /// </summary>
            internal static void DeserializeToadStructure(string Path)
            {
                if (!File.Exists(Path)) return;
                xmlDoc = new XmlDocument();
                xmlDoc.Load(Path);
                

                XmlNode root = xmlDoc.DocumentElement;
                s_ServerList.Nodes[0].Text = root.Name;

                XmlNode connectionHierarchy = xmlDoc.DocumentElement.SelectSingleNode("ConnectionHierarchy");
                XmlNode sqlPlatform = null;
                int count = connectionHierarchy.ChildNodes.Count;
                               
                foreach( XmlNode node in connectionHierarchy.ChildNodes)
                {
                    if (node.Name == "DbPlatform" && node.Attributes["name"].Value == "SQL Server")
                        sqlPlatform = node;
                }
                // With no matching platform, the method returns before clearing, so the old
                // children remain.
                if ( sqlPlatform == null )
                    return;

                s_ServerList.Nodes[0].Nodes.Clear();

                ServerNode newNode;
            
                XmlNode connectionsNode = sqlPlatform.SelectSingleNode("Connections");
                // This check comes after the clear, so a platform without Connections leaves the
                // root empty and not expanded.
                if ( connectionsNode == null )  
                    return;

                foreach( XmlNode connection in connectionsNode.ChildNodes)
                {
                    if (connection.Name != "Connection") continue;
                    // Host is taken without a null check, so a Connection without a Host element
                    // throws.
                    XmlNode host  = connection.SelectSingleNode("Host");
                    newNode = new ServerNode();
                    newNode.Text = host.InnerText;
                    newNode.ConnectionParams.Server = host.InnerText;

                    XmlNode User  = connection.SelectSingleNode("User");
                    if ( User != null)  newNode.ConnectionParams.Login = User.InnerText;

                    XmlNode DBNode  = connection.SelectSingleNode("Database");
                    if ( DBNode != null)  newNode.ConnectionParams.Database = DBNode.InnerText;

                    XmlNode WinAuth   = connection.SelectSingleNode("WinAuth");
                    // Windows authentication is set only when the text is exactly "True", compared
                    // case-sensitively; any other text clears it.
                    if ( WinAuth != null)  newNode.ConnectionParams.NTAuth = (WinAuth.InnerText=="True");

                    newNode.InernalNewNode = false;
                    s_ServerList.Nodes[0].Nodes.Add(newNode);
                }

                // Without Groups, only the flat connection list is shown, and the root is expanded
                // before returning.
                XmlNode groupsNode = sqlPlatform.SelectSingleNode("Groups");
                if ( groupsNode == null )  
                {
                    s_ServerList.Nodes[0].Expand();
                    return;
                }

                ParseToadGroups((BaseNode)s_ServerList.Nodes[0], groupsNode);

                s_ServerList.Nodes[0].Expand();
            }

                                    

            /// <summary>
            /// Recursive walk of a group element. A Group becomes a group node; a Connections
            /// element passes its children to the same parent; a Connection becomes a server node.
            /// Exceptions are caught only for Group: a missing name attribute skips that group, but
            /// a failure deeper down keeps the group with whatever children were added before it.
            /// </summary>
            private static void ParseToadGroups(BaseNode node, XmlNode xmlNode)
            {
                foreach( XmlNode rootNode in xmlNode.ChildNodes)
                {
                    if ( rootNode.Name == "Group")
                    {
                        try
                        {
                            ServerGroupNode group = new ServerGroupNode();
                            group.Text = rootNode.Attributes["name"].Value.ToString();
                            group.InernalNewNode = false;
                            node.AddChild(group);

                            ParseToadGroups(group, rootNode) ;
                        }
                        catch
                        {
                        }
                    }
                    #region connections
                    else if (rootNode.Name == "Connections")
                    {
                        ParseToadGroups(node, rootNode);
                    }
                    else if (rootNode.Name == "Connection")
                    {
                        XmlNode host  = rootNode.SelectSingleNode("Host");
                        ServerNode Server = new ServerNode();
                        Server.Text = host.InnerText;
                        Server.ConnectionParams.Server = host.InnerText;

                        XmlNode User  = rootNode.SelectSingleNode("User");
                        if ( User != null)  Server.ConnectionParams.Login = User.InnerText;

                        XmlNode DBNode  = rootNode.SelectSingleNode("Database");
                        if ( DBNode != null)  Server.ConnectionParams.Database = DBNode.InnerText;

                        XmlNode WinAuth   = rootNode.SelectSingleNode("WinAuth");
                        if ( WinAuth != null)  
                            Server.ConnectionParams.NTAuth = (WinAuth.InnerText=="True");
                        
                        Server.InernalNewNode = false;
                        node.AddChild(Server);
                    }
                    #endregion
                }
            }
            #endregion

        }

    }
