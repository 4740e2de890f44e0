/*
 * Holds the settings for one SQL Server connection and turns them into connection strings. An
 * instance created without a source copies the first registered server from Settings if one
 * exists; otherwise it keeps the defaults of (local) and Windows authentication. The Server getter
 * resolves a local alias to the machine name and writes the result back to the field. Equality and
 * hashing use only the trimmed, lowercased server field, so entries for one server with different
 * logins compare equal.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.PL
{
    public class ConnectParams : ICloneable
    {

        /// <summary>
        /// Passes null so the registered-server fallback in the copy constructor applies.
        /// </summary>
        public ConnectParams()
            : this(null)
        {
        }

        private string m_server = "(local)";
        private string m_database = "";
        private string m_login = "";
        private string m_pwd = "";
        private bool m_ntAuth = true;
        private string m_caption = "";
        private string m_description = "";

        public ConnectParams(ConnectParams source)
        {
            // Clone passes this instance, so the fallback applies only when the source is
            // genuinely null.
            if (source == null && Quest.LogReader.SqlServer.Settings.RegisteredServers.Count > 0)
            {
                source = Quest.LogReader.SqlServer.Settings.RegisteredServers[0];
            }
            
            if (source != null)
            {
                this.m_server = source.m_server;
                this.m_database = source.m_database;
                this.m_login = source.m_login;
                this.m_pwd = source.m_pwd;
                this.m_ntAuth = source.m_ntAuth;

                this.m_caption = source.m_caption;
                this.m_description = source.m_description;
            }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; }
        }

        public string Password
        {
            get
            {
                // A null password reads as empty, and the field is normalized to empty at the same
                // time.
                if (m_pwd == null)
                {
                    m_pwd = String.Empty;
                }
                return m_pwd;
            }
            set { m_pwd = value; }
        }

        public string Server
        {
            get
            {
                string current = m_server;
                string instance = "";
                // Splits host from instance only when the backslash comes after position 0. For
                // example, (local)\SQLEXPRESS on machine PC1 becomes PC1\SQLEXPRESS and is stored
                // back into the field.
                if (current.IndexOf(@"\") > 0)
                {
                    instance = current.Substring(current.IndexOf(@"\") + 1);
                    current = current.Substring(0, current.IndexOf(@"\"));
                }
                // if current value is empty, "(local)" or "." (the current computer)
                if (current == String.Empty || current.ToLower() == "(local)" || current == ".")
                {
                    current =  System.Windows.Forms.SystemInformation.ComputerName;

                    // if instance doesn't exist
                    if (instance == String.Empty)
                    {
                        // reset DataSource to current computer name without instance name
                        m_server = current; 
                    }
                    else
                    {
                        // reset DataSource to current computer name and instance name
                        m_server = current + @"\" + instance;
                    }
                }
                // Returns the field, so a non-local host keeps exactly the text it was given.
                return m_server;
            }
            // The value must be non-null, since Trim is called on it.
            set { m_server = value.Trim(); }
        }

        public string Database
        {
            get { return m_database; }
            set { m_database = value.Trim(); }
        }

        public string Login
        {
            get
            {
                if (m_login == null)
                {
                    m_login = String.Empty;
                }
                return m_login;
            }
            set { m_login = value.Trim(); }
        }

        public bool NTAuth
        {
            get { return m_ntAuth; }
            set { m_ntAuth = value; }
        }

        /// <summary>
        /// Reading Server here may rewrite the stored server name. The password is wrapped in
        /// single quotes with any embedded quotes doubled, so it's becomes 'it''s'.
        /// </summary>
        public string GetConnectionString()
        {
            string cs = "server=" + Server + ";";
            if (NTAuth)
            {
                cs += "integrated security=SSPI;";
            }
            else
            {
                cs += "user id=" + Login + ";";
                cs += "password='" + Password.Replace("'", "''") + "';";
            }
            cs += "Application Name=" + Quest.LogReader.SqlServer.Settings.AppName + ";";
            return cs;
        }

        /// <summary>
        /// Same as the parameterless overload, but turns pooling off and sets Connect Timeout,
        /// which is given in seconds.
        /// </summary>
        public string GetConnectionString(int ConnectionTimeOut)
        {
            string cs = "server=" + Server + ";";
            if (NTAuth)
            {
                cs += "integrated security=SSPI;";
            }
            else
            {
                cs += "user id=" + Login + ";";
                cs += "password='" + Password.Replace("'", "''") + "';";
            }
            cs += "Application Name=" + Quest.LogReader.SqlServer.Settings.AppName + ";";
            cs += "pooling=false;";
            cs += "Connect Timeout=" + ConnectionTimeOut.ToString() + ";";
            return cs;
        }

        public override string ToString()
        {
            return m_server;
        }

        public override int GetHashCode()
        {
            // Uses the raw field rather than the Server getter, so (local) and the machine name
            // hash differently until the getter has rewritten the field.
            return m_server.Trim().ToLower().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ConnectParams && (obj as ConnectParams).m_server.Trim().ToLower() == this.m_server.Trim().ToLower();
        }

        /// <summary>
        /// Same format as GetConnectionString but omits the password.
        /// </summary>
        public string Dump()
        {
            string cs = "server=" + Server + ";";
            if (NTAuth)
            {
                cs += "integrated security=SSPI;";
            }
            else
            {
                cs += "user id=" + Login + ";";
            }
            cs += "Application Name=" + Quest.LogReader.SqlServer.Settings.AppName + ";";
            return cs;
        }

        #region ICloneable Members

        /// <summary>
        /// Every field is a string or a bool, so the copy behaves independently of the original.
        /// </summary>
        public object Clone()
        {
            return new ConnectParams(this);
        }

        #endregion
    }
}
