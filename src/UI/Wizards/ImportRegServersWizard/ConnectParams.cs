/*
 * Holds the settings for one SQL Server connection (server, database, login, password and
 * integrated-authentication flag), plus a caption and a description, and turns them into a
 * connection string. The string setters trim their input. The Server getter reports "." or an
 * empty name as "(local)". The copy constructor copies only the five connection fields, while
 * Clone copies all seven values through the property setters.
 */
using System;

namespace Quest.LogReader.SqlServer.UI.Wizards.ImportRegServersWizard
{
    public class ConnectParams : ICloneable
    {
        public ConnectParams()
            : this(null)
        {
        }

        /// <summary>
        /// With a null source every field keeps its initializer: server "(local)", integrated
        /// authentication on, and empty strings for the rest. Caption and Description are never
        /// copied here, so they stay empty.
        /// </summary>
        public ConnectParams(ConnectParams source)
        {
            if (source != null)
            {
                m_server = source.m_server;
                m_database = source.m_database;
                m_login = source.m_login;
                m_pwd = source.m_pwd;
                m_ntAuth = source.m_ntAuth;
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

        public String Password
        {
            get
            {
                return m_pwd;
            }
            set
            {
                // A null password is stored as empty, so the Replace call in GetConnectionString
                // always has a string to work on.
                if (value == null)
                {
                    value = string.Empty;
                }
                m_pwd = value;
            }
        }

        public String Server
        {
            get 
            {
                // Both "." and "" are shown as "(local)"; for example, after Server = " . " the
                // trim stores "." and the getter returns "(local)".
                if (m_server == "." || m_server == string.Empty)
                {
                    return "(local)";
                }
                return m_server; 
            }
            set { m_server = value.Trim(); }
        }

        public String Database
        {
            get { return m_database; }
            set { m_database = value.Trim(); }
        }

        public string Login
        {
            get { return m_login; }
            set 
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                m_login = value.Trim(); 
            }
        }

        public bool NTAuth
        {
            get { return m_ntAuth; }
            set { m_ntAuth = value; }
        }

        public string GetConnectionString()
        {
            // Trace: Server "srv1", NTAuth false, Login "sa", Password "a'b", Database "" gives
            // "server=srv1;user id=sa;password='a''b';pooling=false;" with no database key.
            string conStr = "server=" + Server + ";";
            if (NTAuth)
            {
                conStr = conStr + "integrated security=SSPI;";
            }
            else
            {
                conStr = conStr + "user id=" + Login + ";";
                // The password is wrapped in single quotes and each embedded quote is doubled, so
                // a quote inside the password cannot end the value early.
                conStr = conStr + "password='" + Password.Replace("'", "''") + "';";
            }
            conStr = conStr + "pooling=false;";
            // The database key is written only when a name is set.
            if (Database.Length > 0)
            {
                conStr = conStr + "database=" + Database + ";";
            }

            return conStr;
        }

        public Object Clone()
        {
            // Values pass through the setters again, so they are trimmed a second time, and a
            // stored "." comes back as "(local)" in the copy.
            ConnectParams n = new ConnectParams();
            n.Login = this.Login;
            n.NTAuth = this.NTAuth;
            n.Password = this.Password;
            n.Server = this.Server;
            n.Caption = this.Caption;
            n.Description = this.Description;
            n.Database = this.Database;
            return n;
        }

        #region Fields
        /// <summary>
        /// Defaults describe a local server reached with integrated authentication.
        /// </summary>
        private string m_server = "(local)";
        private string m_database = string.Empty;
        private string m_login = string.Empty;
        private string m_pwd = string.Empty;
        private bool m_ntAuth = true;

        private string m_caption = string.Empty;
        private string m_description = string.Empty;

        #endregion
    }
}
