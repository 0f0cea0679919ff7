using System.DirectoryServices;
using System.Text;
using UMS;
using UMS.Common;

namespace Utilities
{
    /// <summary>
    /// Active Directory look-ups through LDAP (System.DirectoryServices; Windows only at run time).
    /// The root entry passed in carries the service account that every look-up binds with.
    /// </summary>
    public class AD
    {
        /// <summary>The user (by sAMAccountName) under the root, with all its properties, or null.</summary>
        public SearchResult GetUserInfoNew(string UserName, DirectoryEntry Root)
        {
            using DirectorySearcher searcher = new(Root, "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + EscapeFilterValue(UserName) + "))");
            return searcher.FindOne();
        }

        /// <summary>
        /// The user's primary SMTP address (the proxyAddresses value written "SMTP:"), else its mail attribute.
        /// Throws UMSException when the user is not in the domain.
        /// </summary>
        public string GetPrimaryMailAdressNew(string UserName, DirectoryEntry Root)
        {
            SearchResult user = GetUserInfoNew(UserName, Root) ?? throw new UMSException("User " + UserName + " not found in " + Root.Path, UMSExceptionCode.UserNotFound);
            foreach (object proxyAddress in user.Properties["proxyAddresses"])
            {
                string address = proxyAddress.ToString();
                if (address.StartsWith("SMTP:", StringComparison.Ordinal))
                {
                    return address.Substring(5);
                }
            }
            return user.Properties["mail"].Count > 0 ? user.Properties["mail"][0].ToString() : "";
        }

        /// <summary>The NetBIOS name of the domain that LDAPPath points at (its crossRef in the configuration partition).</summary>
        public string GetNetBiosName(string LDAPPath, DirectoryEntry Root)
        {
            using DirectoryEntry rootDSE = WithCredentials(Root, ServerPrefix(LDAPPath) + "RootDSE");
            string domainDN = rootDSE.Properties["defaultNamingContext"].Value.ToString();
            using DirectoryEntry partitions = WithCredentials(Root, ServerPrefix(LDAPPath) + "CN=Partitions," + rootDSE.Properties["configurationNamingContext"].Value);
            using DirectorySearcher searcher = new(partitions, "(&(objectClass=crossRef)(nCName=" + EscapeFilterValue(domainDN) + ")(nETBIOSName=*))", ["nETBIOSName"]);
            SearchResult result = searcher.FindOne();
            return result == null ? "" : result.Properties["nETBIOSName"][0].ToString();
        }

        /// <summary>
        /// The host name of an Exchange server of the given version holding the given role, preferring one in the domain;
        /// "" when there is none (and for Office 365).
        /// </summary>
        public string GetExchangeServerNew(string Domain, DirectoryEntry Root, ExchangeServerRoleType ExchangeServerRoleType, ExchangeSetting ExchangeVersion)
        {
            string serialNumber;
            switch (ExchangeVersion)
            {
                case ExchangeSetting.Exchange2010:
                    serialNumber = "Version 14.";
                    break;
                case ExchangeSetting.Exchange2013:
                    serialNumber = "Version 15.0";
                    break;
                case ExchangeSetting.Exchange2016:
                    serialNumber = "Version 15.1";
                    break;
                case ExchangeSetting.Exchange2019:
                    serialNumber = "Version 15.2";
                    break;
                default:
                    return "";
            }

            string prefix = ServerPrefix(Root.Path);
            using DirectoryEntry rootDSE = WithCredentials(Root, prefix + "RootDSE");
            using DirectoryEntry configuration = WithCredentials(Root, prefix + rootDSE.Properties["configurationNamingContext"].Value);
            using DirectorySearcher searcher = new(configuration, "(objectCategory=msExchExchangeServer)", ["serialNumber", "msExchCurrentServerRoles", "networkAddress"]);
            searcher.PageSize = 1000;

            List<string> servers = new();
            foreach (SearchResult server in searcher.FindAll())
            {
                if (server.Properties["serialNumber"].Count == 0 || !server.Properties["serialNumber"][0].ToString().StartsWith(serialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (server.Properties["msExchCurrentServerRoles"].Count == 0 || ((int)server.Properties["msExchCurrentServerRoles"][0] & (int)ExchangeServerRoleType) == 0)
                {
                    continue;
                }
                foreach (object networkAddress in server.Properties["networkAddress"])
                {
                    if (networkAddress.ToString().StartsWith("ncacn_ip_tcp:", StringComparison.OrdinalIgnoreCase))
                    {
                        servers.Add(networkAddress.ToString().Substring("ncacn_ip_tcp:".Length));
                    }
                }
            }
            return servers.FirstOrDefault(x => x.EndsWith("." + Domain, StringComparison.OrdinalIgnoreCase)) ?? servers.FirstOrDefault() ?? "";
        }

        // "LDAP://server/" of an LDAP path ("LDAP://" for a serverless one).
        private static string ServerPrefix(string LDAPPath)
        {
            string rest = LDAPPath.Substring(LDAPPath.IndexOf("://", StringComparison.Ordinal) + 3);
            int slash = rest.IndexOf('/');
            string server = slash >= 0 ? rest.Substring(0, slash) : (rest.Contains('=') ? "" : rest);
            return "LDAP://" + (server == "" ? "" : server + "/");
        }

        // An entry for another path that binds with the root's credentials: an entry from a search result carries the
        // search root's credentials, and moving its path keeps them.
        private static DirectoryEntry WithCredentials(DirectoryEntry Root, string Path)
        {
            using DirectorySearcher searcher = new(Root) { SearchScope = SearchScope.Base };
            DirectoryEntry entry = searcher.FindOne().GetDirectoryEntry();
            entry.Path = Path;
            return entry;
        }

        // RFC 4515 escaping of a value in a search filter.
        private static string EscapeFilterValue(string Value)
        {
            StringBuilder escaped = new();
            foreach (char c in Value ?? "")
            {
                escaped.Append(c is '\\' or '*' or '(' or ')' or '\0' ? "\\" + ((int)c).ToString("x2") : c.ToString());
            }
            return escaped.ToString();
        }
    }
}
