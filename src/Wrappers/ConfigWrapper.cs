/*
 * Keeps a registry of server connections in an XML file, arranged as nested ServerGroup elements
 * under Root/Hierarchy/Platform/Servers. Every public call goes through getRootNode, which loads
 * the file once into m_doc and, when asked to create, builds any missing part of that path. Later
 * calls reuse the cached document even if the file changes on disk. Edits only change the
 * in-memory tree and set m_changed, so nothing reaches disk until Save. Group paths are
 * backslash-joined names matched without regard to case, and passwords pass through
 * StringFormatter on the way in and out.
 */
namespace Quest.LogReader.SqlServer.Wrappers
{
    #region Using directives

    using System;
    using System.Xml;
    using System.IO;

    using Quest.LogReader.SqlServer.PL;

    #endregion Using directives

    public class ConfigWrapper
    {
        #region Public Methods

        /// <summary>
        /// A null, blank or "default" argument (trimmed, any case) selects Settings.ConfigFileName;
        /// any other value is kept untrimmed as the path.
        /// </summary>
        public ConfigWrapper(string configFile)
        {
            if ((configFile == null) || (configFile.Trim() == string.Empty) || (configFile.Trim().ToLower() == "default"))
            {
                m_configFile = Settings.ConfigFileName;
            }
            else
            {
                m_configFile = configFile;
            }
        }

        public void Save()
        {
            // Skipping the write when nothing changed means a read-only session never rewrites the
            // file; m_changed is cleared only after the save returns, so a failed write leaves it
            // set for another try.
            if (m_changed)
            {
                m_doc.Save(m_configFile);
                m_changed = false;
            }
        }

        public void EnumServers(EnumDelegate callback)
        {
            // Passing false makes a missing file throw FileNotFoundException, and a missing
            // Hierarchy, Platform or Servers element throw ApplicationException, instead of
            // creating them.
            XmlElement rootNode = getRootNode(false);

            enumServers(rootNode, string.Empty, callback);
        }

        public void UnregisterServer(ServerWrapper server)
        {
            XmlElement rootNode = getRootNode(false);
            XmlElement node = findServer(rootNode, server);
            if (node != null)
            {
                // Only the Server element is removed; its ServerGroup ancestors stay in the file
                // even when left empty. An unknown server is ignored and leaves m_changed
                // untouched.
                node.ParentNode.RemoveChild(node);
                m_changed = true;
            }
        }

        public void RegisterServer(ServerWrapper server)
        {
            XmlElement rootNode = getRootNode(true);

            // Duplicates are checked within the server's own group only, by trimmed name without
            // regard to case, so the same name can be registered under different groups.
            if (findServer(rootNode, server) != null)
            {
                throw new Exception("Server already registered");
            }

            // With create set, each missing level of the group path is added, so registering into
            // "A\B" on an empty file creates both ServerGroup elements.
            XmlElement groupNode = findGroupNode(rootNode, server.Group, true);

            XmlElement node = rootNode.OwnerDocument.CreateElement("Server");

            node.SetAttribute("Name", server.Name);
            // These two attributes are written with fixed values and are not read back by
            // enumServers.
            node.SetAttribute("Promt", false.ToString());
            node.SetAttribute("HasConnParam", true.ToString());
            node.SetAttribute("WinAuth", server.Connect.NTAuth.ToString());
            // Windows authentication stores an empty Login and Password. Otherwise the password is
            // encrypted by StringFormatter.FormatString and decrypted again in enumServers.
            if (!server.Connect.NTAuth)
            {
                node.SetAttribute("Login", server.Connect.Login);
                node.SetAttribute("Password", StringFormatter.FormatString(server.Connect.Password));
            }
            else
            {
                node.SetAttribute("Login", string.Empty);
                node.SetAttribute("Password", string.Empty);
            }

            groupNode.AppendChild(node);

            m_changed = true;
        }

        public void LoadConnectionInfo(ConnectParams connect)
        {
            bool isFound = false;
            // Servers are visited depth first in document order across all groups, and the
            // callback returns false on the first match to stop the walk. If two groups hold the
            // same name, the earlier one wins. The match trims and ignores case, so " SQL01 "
            // matches "sql01".
            EnumServers(
                delegate(object data)
                {
                    ServerWrapper server = (ServerWrapper)data;
                    if (server.Name.ToLower().Trim() == connect.Server.ToLower().Trim())
                    {
                        connect.NTAuth = server.Connect.NTAuth;
                        connect.Login = server.Connect.Login;
                        connect.Password = server.Connect.Password;
                        isFound = true;

                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            );

            // isFound is set inside the anonymous method, which captures it, because the walk
            // itself reports nothing back.
            if (!isFound)
            {
                throw new Exception(string.Format("Server '{0}' is not registered.", connect.Server));
            }
        }
        #endregion Public Methods

        #region Private Methods.

        private XmlElement getRootNode(bool create)
        {
            XmlDocument doc;

            // The document is loaded at most once per instance. A missing file with create false
            // throws before m_doc is set, so a later call tries again.
            if (m_doc == null)
            {
                doc = new XmlDocument();

                if (!File.Exists(m_configFile))
                {
                    if (create)
                    {
                        // A new document counts as a change, so the next Save writes the file even
                        // if nothing else is added.
                        m_changed = true;

                        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty));

                        XmlElement rootElement = doc.CreateElement("Root");

                        rootElement.SetAttribute("AppName", Settings.AppName);
                        rootElement.SetAttribute("Version", "1.0");

                        doc.AppendChild(rootElement);
                    }
                    else
                    {
                        throw new FileNotFoundException(string.Format("Configuration file '{0}' not found.", m_configFile));
                    }
                }
                else
                {
                    doc.Load(m_configFile);
                }

                m_doc = doc;
            }
            else
            {
                doc = m_doc;
            }

            XmlElement hierarchyNode = (XmlElement)doc.DocumentElement.SelectSingleNode("Hierarchy");

            if (hierarchyNode == null)
            {
                if (create)
                {
                    m_changed = true;
                    hierarchyNode = doc.CreateElement("Hierarchy");
                    doc.DocumentElement.AppendChild(hierarchyNode);
                }
                else
                {
                    throw new ApplicationException("Invalid configuration file format");
                }
            }

            // The platform element is picked by its Name attribute, not just by element name, so
            // the children are scanned and the first match wins.
            XmlElement platformNode = null;

            // I have to enum nodes because I need to find correct attribute value
            foreach (XmlElement node in hierarchyNode.ChildNodes)
            {
                if ((node.Name == "Platform") && (node.Attributes["Name"] != null) && (node.Attributes["Name"].Value == "Microsoft SQL Servers"))
                {
                    platformNode = node;
                    break;
                }
            }

            if (platformNode == null)
            {
                if (create)
                {
                    m_changed = true;
                    platformNode = doc.CreateElement("Platform");
                    platformNode.SetAttribute("Name", "Microsoft SQL Servers");
                    hierarchyNode.AppendChild(platformNode);
                }
                else
                {
                    throw new ApplicationException("Invalid configuration file format");
                }
            }

            // The Servers element is the root passed to every group and server search; groups and
            // servers are looked up only below it.
            XmlElement rootNode = (XmlElement)platformNode.SelectSingleNode("Servers");

            if (rootNode == null)
            {
                if (create)
                {
                    m_changed = true;
                    rootNode = doc.CreateElement("Servers");
                    platformNode.AppendChild(rootNode);
                }
                else
                {
                    throw new ApplicationException("Invalid configuration file format");
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Walks one group level and recurses into each ServerGroup, building the group path as it
        /// goes. A Server under group "East" inside "Prod" is reported with "Prod\East", while
        /// servers directly under Servers get an empty path. Returns false once the callback asks
        /// to stop, and every level above then returns at once.
        /// </summary>
        private bool enumServers(XmlElement groupNode, string groupName, EnumDelegate callback)
        {
            foreach (XmlElement node in groupNode.ChildNodes)
            {
                if (node.Name == "ServerGroup")
                {
                    string name = string.Empty;

                    if (node.Attributes["Name"] != null)
                    {
                        // A ServerGroup without a Name attribute contributes an empty segment,
                        // giving paths such as "Prod\" for the servers inside it.
                        name = node.Attributes["Name"].Value.Trim();
                    }

                    if (!enumServers(node, groupName == string.Empty ? name : groupName + "\\" + name, callback))
                    {
                        return false;
                    }
                }
                else if (node.Name == "Server")
                {
                    ConnectParams connect = new ConnectParams();

                    if (node.Attributes["Name"] != null)
                    {
                        connect.Server = node.Attributes["Name"].Value.Trim();
                    }

                    if (node.Attributes["WinAuth"] != null)
                    {
                        // bool.Parse accepts only true or false, ignoring case and surrounding
                        // white space; any other text throws and ends the enumeration.
                        connect.NTAuth = bool.Parse(node.Attributes["WinAuth"].Value);
                    }

                    // Credentials are read only for SQL Server authentication, matching what
                    // RegisterServer writes.
                    if (!connect.NTAuth)
                    {
                        if (node.Attributes["Login"] != null)
                        {
                            connect.Login = node.Attributes["Login"].Value;
                        }
                        if (node.Attributes["Password"] != null)
                        {
                            connect.Password = StringFormatter.UnFormatString(node.Attributes["Password"].Value);
                        }
                    }

                    if (!callback(new ServerWrapper(connect, groupName)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private XmlElement findServer(XmlElement rootNode, ServerWrapper server)
        {
            // A missing group gives null rather than being created, so this lookup never edits the
            // document.
            XmlElement groupNode = findGroupNode(rootNode, server.Group, false);

            if (groupNode == null)
            {
                return null;
            }
            else
            {
                return findServerNode(groupNode, server.Name);
            }
        }

        /// <summary>
        /// Resolves a backslash-separated group path one level per call: "A\B\C" takes "A" here and
        /// passes "B\C" on. Each segment is trimmed and compared without case, and the first
        /// matching ServerGroup wins. An empty path means the given root. When no child matches,
        /// create false gives null, while create true appends a new ServerGroup, sets m_changed and
        /// continues below it.
        /// </summary>
        private XmlElement findGroupNode(XmlElement rootNode, string group, bool create)
        {
            if (group == string.Empty)
            {
                return rootNode;
            }
            else
            {
                string thisLevel;
                string nextLevel;

                if (group.IndexOf('\\') >= 0)
                {
                    thisLevel = group.Substring(0, group.IndexOf('\\')).Trim();
                    // The rest of the path is not trimmed here; the next call trims its own first
                    // segment.
                    nextLevel = group.Substring(group.IndexOf('\\') + 1);
                }
                else
                {
                    thisLevel = group.Trim();
                    nextLevel = string.Empty;
                }

                foreach (XmlElement node in rootNode.ChildNodes)
                {
                    if (node.Name == "ServerGroup")
                    {
                        string name = string.Empty;

                        if (node.Attributes["Name"] != null)
                        {
                            name = node.Attributes["Name"].Value.Trim();
                        }

                        if (string.Compare(name, thisLevel, true) == 0)
                        {
                            if (nextLevel == string.Empty)
                            {
                                return node;
                            }
                            else
                            {
                                return findGroupNode(node, nextLevel, create);
                            }
                        }
                    }
                }


                if (create)
                {
                    m_changed = true;

                    XmlElement node = rootNode.OwnerDocument.CreateElement("ServerGroup");

                    node.SetAttribute("Name", thisLevel);

                    rootNode.AppendChild(node);

                    if (nextLevel == string.Empty)
                    {
                        return node;
                    }
                    else
                    {
                        return findGroupNode(node, nextLevel, create);
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        private XmlElement findServerNode(XmlElement groupNode, string name)
        {
            // Only direct children of the group are searched, so servers in sub-groups are not
            // found.
            name = name.Trim();
            foreach (XmlElement node in groupNode.ChildNodes)
            {
                if (node.Name == "Server")
                {
                    string nodeName = string.Empty;

                    if (node.Attributes["Name"] != null)
                    {
                        nodeName = node.Attributes["Name"].Value.Trim();
                    }

                    if (string.Compare(nodeName, name, true) == 0)
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        #endregion Private Methods.

        #region Private Fields.

        private string m_configFile = string.Empty;
        /// <summary>
        /// Set by every edit to the tree and cleared by Save.
        /// </summary>
        private bool m_changed = false;

        /// <summary>
        /// Null until the first getRootNode call that loads or creates a document.
        /// </summary>
        private XmlDocument m_doc = null;

        #endregion Private Fields.
    }
}
