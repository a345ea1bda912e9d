using System.Net;
using System.Security;
using System.Runtime.InteropServices;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;

namespace welreTix.netcore.Controller.Recognizer.SNMP
{
    /// <summary>
    /// The agent's SNMP calls (get, walk, trap, MIB listing) over the SNMP library's Messenger. v1/v2c
    /// use the community; v3 uses the user name (the library carries noAuthNoPriv only, so a v3 call
    /// with a password is answered by the agent's report and fails).
    /// </summary>
    public static class Methods
    {
        public static List<Variable> Get(List<Variable> variables, string community, IPEndPoint endPoint, VersionCode version,
            SNMPV3Security security, string userName, SecureString password, SecureString priv, int timeout,
            SNMPV3AuthenticationProvider authenticationProvider, SNMPV3PrivacyProvider privacyProvider, bool next)
        {
            var data = Community(community, version, userName);
            try
            {
                var result = next
                    ? Messenger.GetNext(version, endPoint, data, variables, timeout)
                    : Messenger.Get(version, endPoint, data, variables, timeout);
                return result.ToList();
            }
            catch (ErrorException e) when (e.Body.ErrorIndex > 0)
            {
                // The caller drops the variable the agent refused and asks again.
                throw new MinIndexException(e.Body.ErrorIndex - 1, e.Body.ErrorStatus);
            }
        }

        public static List<Variable> Walk(ObjectIdentifier table, string community, IPEndPoint endPoint, VersionCode version, WalkMode mode,
            SNMPV3Security security, string userName, SecureString password, SecureString priv, int timeout,
            SNMPV3AuthenticationProvider authenticationProvider, SNMPV3PrivacyProvider privacyProvider)
        {
            var result = new List<Variable>();
            Messenger.Walk(version, endPoint, Community(community, version, userName), table, result, timeout, mode);
            return result;
        }

        public static List<Variable> WalkV3(ObjectIdentifier table, string community, IPEndPoint endPoint, VersionCode version, WalkMode mode,
            SNMPV3AuthenticationProvider authenticationProvider, string userName, string password, string phrase,
            SNMPV3PrivacyProvider privacyProvider, int timeout)
        {
            return Walk(table, community, endPoint, version, mode, Security(password, phrase), userName, ToSecure(password), ToSecure(phrase),
                timeout, authenticationProvider, privacyProvider);
        }

        public static List<Variable> GetV3(List<Variable> variables, string community, IPEndPoint endPoint, VersionCode version, WalkMode mode,
            SNMPV3AuthenticationProvider authenticationProvider, string userName, string password, string phrase,
            SNMPV3PrivacyProvider privacyProvider, int timeout)
        {
            return Get(variables, community, endPoint, version, Security(password, phrase), userName, ToSecure(password), ToSecure(phrase),
                timeout, authenticationProvider, privacyProvider, false);
        }

        /// <summary>Every OID the agent shows (a walk of 1.3.6.1), for checking configured OIDs against.</summary>
        public static Memory<string> GetAllVariables(string community, IPEndPoint endPoint, VersionCode version, string userName,
            string password, string phrase, SNMPV3AuthenticationProvider authenticationProvider, SNMPV3PrivacyProvider privacyProvider, int timeout)
        {
            var variables = Walk(new ObjectIdentifier("1.3.6.1"), community, endPoint, version, WalkMode.WithinSubtree, Security(password, phrase),
                userName, ToSecure(password), ToSecure(phrase), timeout, authenticationProvider, privacyProvider);
            return variables.Select(y => y.Id.ToString()).ToArray();
        }

        /// <summary>Sends the OID as a v2 trap, or as an inform (then the agent's acknowledged variables come back).</summary>
        public static List<Variable> Trap(ObjectIdentifier oid, string community, IPEndPoint endPoint, VersionCode version, SNMPV3Security security,
            string userName, SecureString password, SecureString priv, bool inform, int timeout)
        {
            return Messenger.SendTrapV2(version, endPoint, Community(community, version, userName), new List<Variable> { new Variable(oid) }, inform, timeout).ToList();
        }

        /// <summary>
        /// Groups a walked table into rows: entry.column.index variables become one dictionary per index,
        /// keyed by column number, in the order the rows came.
        /// </summary>
        public static List<Dictionary<string, string>> DistinctMessages(List<Variable> variables, string table, string entry)
        {
            var rows = new Dictionary<string, Dictionary<string, string>>();
            string prefix = entry.TrimStart('.') + ".";
            foreach (var variable in variables)
            {
                string id = variable.Id.ToString();
                if (!id.StartsWith(prefix))
                {
                    continue;
                }
                string rest = id.Substring(prefix.Length);
                int dot = rest.IndexOf('.');
                if (dot < 0)
                {
                    continue;
                }
                string column = rest.Substring(0, dot);
                string index = rest.Substring(dot + 1);
                if (!rows.TryGetValue(index, out var row))
                {
                    row = new Dictionary<string, string> { { "index", index } };
                    rows.Add(index, row);
                }
                row[column] = variable.Data?.ToString();
            }
            return rows.Values.ToList();
        }

        public static SNMPV3AuthenticationProvider GetSnmpv3AuthProvider(string provider)
        {
            return System.Enum.TryParse(provider, true, out SNMPV3AuthenticationProvider value) ? value : SNMPV3AuthenticationProvider.MD5;
        }

        public static SNMPV3PrivacyProvider GetSnmpv3PrivProvider(string provider)
        {
            return System.Enum.TryParse(provider, true, out SNMPV3PrivacyProvider value) ? value : SNMPV3PrivacyProvider.AES;
        }

        private static OctetString Community(string community, VersionCode version, string userName)
        {
            return new OctetString(version == VersionCode.V3 ? (string.IsNullOrEmpty(userName) ? "Admin" : userName) : community);
        }

        private static SNMPV3Security Security(string password, string phrase)
        {
            return string.IsNullOrEmpty(password) ? SNMPV3Security.NoAuthNoPriv
                : string.IsNullOrEmpty(phrase) ? SNMPV3Security.AuthNoPriv : SNMPV3Security.AuthPriv;
        }

        private static SecureString ToSecure(string text)
        {
            if (text == null)
            {
                return null;
            }
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }
    }

    /// <summary>The agent refused the variable at Index (0-based) of a get.</summary>
    public class MinIndexException : Exception
    {
        public MinIndexException(int index, ErrorCode error) : base("variable " + index + " refused: " + error)
        {
            Index = index;
            Error = error;
        }

        public int Index { get; }
        public ErrorCode Error { get; }
    }
}
