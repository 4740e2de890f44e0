/*
 * Parses and rebuilds a SQL Server server string of the form host, an optional backslash and
 * instance, and an optional comma and port, and tells whether the host names the local machine.
 * The string constructor splits the text with one regex; the Host, Instance and Port setters check
 * single parts; ServerString joins them back and leaves out a default instance or port. The
 * local-host answer is computed on first read and cached until Host changes. Invalid input raises
 * a plain Exception with one fixed message.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;

namespace Quest.LogReader.SqlServer.PL
{
    public class SqlServerStringBuilder
    {
        private string host;
        private string instance;
        private string port;
        private string source;
        /// <summary>
        /// Null means not yet computed; the Host setter resets it because the answer depends only
        /// on host.
        /// </summary>
        private bool? cachedIsLocalIp;

        public bool IsLocalHost
        {
            get
            {
                if (!cachedIsLocalIp.HasValue)
                    cachedIsLocalIp = checkForLocalHost();

                return cachedIsLocalIp.Value;
            }
        }

        public bool IsDefaultInstance
        {
            get
            {
                return instance == null || instance.Length == 0;
            }
        }

        public bool IsDefaultPort
        {
            get
            {
                // A port of 0 counts as default as well as a missing one, so ServerString leaves
                // it out.
                return port == null || port.Length == 0 || Convert.ToUInt16(port) == 0;
            }
        }
        
        public string Host
        {
            get 
            {
                return host;
            }
            set
            {
                if (value == null || value.Length == 0)
                    throw new Exception(errorMessage);
                
                // Rejects any value that contains a backslash or comma, since those characters
                // separate the instance and port in ServerString.
                Regex regex = new Regex(@"^(?<srv>[^\\,]+)$");
                if (!regex.IsMatch(value))
                    throw new Exception(errorMessage);
                
                host = regex.Match(value).Result("${srv}");
                
                cachedIsLocalIp = null;   
            }
        }

        public string Instance
        {
            get 
            {
                return instance;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    instance = null;
                }
                else
                {
                    Regex regex = new Regex(@"^(?<inst>[^\\,]+)$");
                    if (!regex.IsMatch(value))
                        throw new Exception(errorMessage);
                
                    instance = regex.Match(value).Result("${inst}");
                }
            }
        }

        public int Port
        {
            get 
            {
                return port == null || port.Length == 0 ? 0 : Convert.ToInt32(port); 
            }
            set
            {
                // -1 clears the port; any other value must lie in 0..65535 and is stored as text,
                // e.g. 1433 becomes "1433".
                if (value == -1)
                    port = null;
                else if (value < 0 || value > 65535)
                    throw new Exception(errorMessage);
                else
                    port = value.ToString();
            }
        }

        public string ServerString
        {
            get
            {
                // Example: host "srv", instance "inst", port "1433" gives srv\inst,1433; with no
                // instance and port 0 the result is just srv.
                string svrName = host;
                if (!IsDefaultInstance)
                    svrName += @"\" + instance;
                if (!IsDefaultPort)
                    svrName += "," + port;
                return svrName;
            }
        }
        
        public SqlServerStringBuilder()
        {
            // "." is one of the names checkForLocalHost accepts as the local machine.
            host = ".";
        }

        public SqlServerStringBuilder(string server)
        {
            if (server == null)
                throw new Exception(errorMessage);

            string source = server.Trim();
            
            // The host runs up to the first backslash or comma, then come the optional instance
            // and a digits-only port. "srv\inst,1433" gives host srv, instance inst, port 1433;
            // groups that do not match give empty strings.
            Regex regex = new Regex(@"^(?<srv>[^\\,]+)(\\(?<inst>[^\\,]+))??(,(?<port>[0-9]+))??$");
            if (!regex.IsMatch(source))
                throw new Exception(errorMessage);
            
            Match matches = regex.Match(source);
            host          = matches.Result("${srv}");
            instance      = matches.Result("${inst}");
            port          = matches.Result("${port}");

            // The digits must also fit an unsigned 16-bit value, so "70000" passes the regex but
            // is rejected here.
            if (port != null && port.Length > 0)
            {
                try
                {
                    Convert.ToUInt16(port);
                }
                catch
                {
                    throw new Exception(errorMessage);
                }
            }
            
            this.source = source;
            this.cachedIsLocalIp = null;
        }

        /// <summary>
        /// Compares the host case-insensitively with the DNS host name, the machine name, the
        /// resolved entry's host name, "." and "(local)", then with each alias and each address of
        /// that entry, and finally against a 127 loopback pattern. IsLocalHost caches the result so
        /// these DNS lookups run once for each host value.
        /// </summary>
        private bool checkForLocalHost()
        {
            string hostName    = Dns.GetHostName();
            string machineName = System.Environment.MachineName;
            IPHostEntry IPEntry     = Dns.GetHostEntry(hostName);
            
            if (0 == String.Compare(host, hostName, true) ||
                0 == String.Compare(host, machineName, true) ||
                0 == String.Compare(host, IPEntry.HostName, true) ||
                0 == String.Compare(host, ".", true) ||
                0 == String.Compare(host, "(local)", true) )
            {
                return true;
            }

            foreach (string alias in IPEntry.Aliases)
            {
                if (0 == String.Compare(host, alias, true))
                {
                    return true;
                }
            }

            foreach (IPAddress ip in IPEntry.AddressList)
            {
                if (0 == String.Compare(host, ip.ToString(), true))
                {
                    return true;
                }
            }

            Regex IpRegex = new Regex(@"^127.[0-9]+.[0-9]+.[0-9]+$");
            if (IpRegex.IsMatch(host)) //127.0.0.0 to 127.255.255.255
            {
                return true;
            }

            return false;
        }

        private static string errorMessage = "Invalid parameter";
    }
}
