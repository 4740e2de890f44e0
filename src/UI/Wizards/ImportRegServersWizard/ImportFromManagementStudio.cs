/*
 * Loads a registered-servers XML file into a BaseNode tree. It scans every ServerType element and
 * keeps the last one whose id attribute equals a fixed value, throwing when there is none.
 * parseNode then mirrors that element's server and group children recursively under the given
 * node, keeping the nesting of the groups.
 */
using System;
using  System.Xml;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
	internal class ImportFromManagementStudio
	{
		#region constructor
			public ImportFromManagementStudio()
			{
			}
		#endregion

		#region internal_methods
			/// <summary>
			/// Works on a BaseNode, not a TreeView, so the caller chooses where the imported nodes
			/// go; load errors propagate to the caller.
			/// </summary>
			public static void Deserialize(string FilePath,BaseNode RootNode)
			{
				XmlDocument doc = new XmlDocument();
                doc.Load(FilePath);
                XmlNodeList nodeList = doc.GetElementsByTagName("ServerType");
                XmlNode MicrosoftSQL=null;

                for( int i = 0;i<nodeList.Count;i++)
                {
                    XmlNode node  = nodeList.Item(i);
                    if ( node.Attributes["id"]!=null && (node.Attributes["id"].Value == "8c91a03d-f9b4-46c0-a305-b5dcc79ff907")  ) MicrosoftSQL = node;
                }
                if ( MicrosoftSQL == null ) throw new System.Exception("*There are no supported server types.");

                parseNode(MicrosoftSQL,RootNode);
			}
		#endregion

		#region private_methods
		#region deserialize_helper
		/// <summary>
		/// Only elements named server or group, compared in lowercase, are handled; any other
		/// element is ignored along with everything inside it.
		/// </summary>
		private static void parseNode( XmlNode ParentXmlNode, BaseNode ParentNode )
		{
			foreach( XmlNode xmlNod in ParentXmlNode.ChildNodes)
			{
				if ( xmlNod.Name.ToLower() == "server")
				{
					XmlAttribute xmlAttribute = xmlNod.Attributes["name"];
					ServerNode node =new ServerNode();
					node.Text =  xmlAttribute.Value;
                    // The description is optional; without it, ConnectionParams.Description is
                    // left as it was.
                    if(xmlNod.Attributes["description"] !=null) 
                        node.ConnectionParams.Description = xmlNod.Attributes["description"].Value;
					node.InernalNewNode = false;

					XmlNode xmlConnectionParams = xmlNod.SelectSingleNode("ConnectionInformation");
					// Without ConnectionInformation, the server node keeps only its text and
					// description, and no connection fields are set.
					if (  xmlConnectionParams != null ) 
					{
						node.ConnectionParams.Caption = xmlAttribute.Value;
						// Get the server name
						node.ConnectionParams.Server = xmlConnectionParams.SelectSingleNode("ServerName").InnerText;
						// Get the authentication info
						node.ConnectionParams.NTAuth = (xmlConnectionParams.SelectSingleNode("AuthenticationType").InnerText == "0");
						// Get the login
						node.ConnectionParams.Login = xmlConnectionParams.SelectSingleNode("UserName").InnerText;
					}
					// Advanced options are read only from inside ConnectionInformation, and only
					// DATABASE is used.
					XmlNode xmlAdvancedParams = xmlConnectionParams == null ? null : xmlConnectionParams.SelectSingleNode("AdvancedOptions");
					if ( xmlAdvancedParams != null )
					{
						XmlNode temp = xmlAdvancedParams.SelectSingleNode("DATABASE");
						if ( temp != null ) 
						{
							node.ConnectionParams.Database = temp.InnerText;
						}
					}
					ParentNode.AddChild(node);
				}
				else if (xmlNod.Name.ToLower() == "group")
				{
					XmlAttribute xmlAttribute =xmlNod.Attributes["name"];
					// The group is added before recursing, so its children attach to a node that
					// is already in the tree.
					ServerGroupNode GroupNode = new ServerGroupNode(xmlAttribute.Value);
					GroupNode.InernalNewNode = false;
					ParentNode.AddChild(GroupNode);
					parseNode(xmlNod, GroupNode);
				}
			}
		}
		#endregion
		#endregion
	}
}
