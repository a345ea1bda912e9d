// Stand-in for the Intel AMT SDK (a device): the WS-Management connection to the device and its CIM
// instances. Instances are addressed as "SELECT * FROM Class WHERE Key='Value'" or by class name;
// the device keeps them in its state.
using System.Collections;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Intel.Manageability;
using Intel.Manageability.Exceptions;

namespace Intel.Management.Wsman
{
    public class MpsManager
    {
        public bool Enabled { get; set; }
        public string HttpProxy { get; set; }
        public string SocksProxy { get; set; }
        public List<string> Hosts { get; set; } = new List<string>();
    }

    public class WsmanConnectionOptions
    {
        public X509Certificate ClientCertificate { get; set; }
    }

    public interface IWsmanItem
    {
        IManagedInstance Object { get; }
    }

    public interface IManagedInstance
    {
        string Text { get; set; }
        string Xml { get; }
        IWsmanItem GetProperty(string name);
        void SetProperty(string name, object value);
    }

    public interface IManagedReference
    {
        IManagedInstance Get();
        void Put(IManagedInstance instance);
        void Delete();
        ManagedReferenceEnumerator Enumerate(object filter, object options);
        IManagedInstance CreateMethodInput(string method);
        IManagedInstance InvokeMethod(IManagedInstance input);
    }

    public interface IWsmanConnection
    {
        string Address { get; set; }
        string Username { get; set; }
        SecureString Password { get; set; }
        string AuthenticationScheme { get; set; }
        WsmanConnectionOptions Options { get; }
        void Identify();
        IManagedReference NewReference(string query);
        IManagedInstance NewInstance(string nameOrXml);
    }

    public class WsmanConnection : IWsmanConnection
    {
        private AmtDevice _device;

        public string Address { get; set; }
        public string Username { get; set; }
        public SecureString Password { get; set; }
        public string AuthenticationScheme { get; set; }
        public WsmanConnectionOptions Options { get; } = new WsmanConnectionOptions();

        /// <summary>
        /// Asks the device at Address who it is; throws when no device answers or the account is
        /// refused.
        /// </summary>
        public void Identify()
        {
            Device();
        }

        internal AmtDevice Device()
        {
            if (_device == null)
            {
                string host = new Uri(Address).Host.Trim('[', ']');
                _device = string.Equals(AuthenticationScheme, "Negotiate", StringComparison.OrdinalIgnoreCase)
                    ? AmtDevice.Connect(host, AmtDevice.Local.Read(d => d.AdminUser), Secure(AmtDevice.Local.Read(d => d.AdminPassword)))
                    : AmtDevice.Connect(host, Username, Password);
            }
            return _device;
        }

        private static SecureString Secure(string text)
        {
            SecureString secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        public IManagedReference NewReference(string query)
        {
            return new ManagedReference(this, query);
        }

        public IManagedInstance NewInstance(string nameOrXml)
        {
            return new ManagedInstance(nameOrXml);
        }
    }

    internal class WsmanItem : IWsmanItem
    {
        private readonly object _value;

        internal WsmanItem(object value)
        {
            _value = value;
        }

        public IManagedInstance Object => _value as IManagedInstance;

        public override string ToString()
        {
            return _value is IManagedInstance instance ? instance.Text ?? instance.Xml : _value?.ToString();
        }
    }

    internal class ManagedInstance : IManagedInstance
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        private readonly string _name;
        private string _xml;

        internal ManagedInstance(string nameOrXml)
        {
            if (nameOrXml != null && nameOrXml.TrimStart().StartsWith("<"))
            {
                _xml = nameOrXml;
                foreach (Match match in Regex.Matches(nameOrXml, @"<(?:\w+:)?(\w+)>([^<]*)</(?:\w+:)?\1>"))
                {
                    Properties[match.Groups[1].Value] = match.Groups[2].Value;
                }
            }
            _name = nameOrXml;
        }

        internal string Method { get; set; }

        public string Text { get; set; }

        public string Xml => _xml ?? $"<{_name}>{System.Security.SecurityElement.Escape(Text)}</{_name}>";

        public IWsmanItem GetProperty(string name)
        {
            return Properties.TryGetValue(name, out object value) ? new WsmanItem(value) : null;
        }

        public void SetProperty(string name, object value)
        {
            if (name == null && value is ManagedInstance embedded)
            {
                foreach (KeyValuePair<string, object> pair in embedded.Properties)
                {
                    Properties[pair.Key] = pair.Value;
                }
                return;
            }
            Properties[name] = value;
        }
    }

    internal class ManagedReference : IManagedReference
    {
        private readonly WsmanConnection _connection;
        private readonly string _className;
        private readonly string _selector;

        internal ManagedReference(WsmanConnection connection, string query)
        {
            _connection = connection;
            Match match = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase);
            _className = match.Success ? match.Groups[1].Value : query.Trim();
            _selector = match.Success ? match.Groups[2].Value.Trim() : string.Empty;
        }

        private string Key => _className + "|" + _selector;

        public override string ToString()
        {
            return _selector.Length > 0 ? $"{_className} WHERE {_selector}" : _className;
        }

        /// <summary>
        /// The instance as the device holds it; the firmware core version comes from the device.
        /// </summary>
        public IManagedInstance Get()
        {
            AmtDevice device = _connection.Device();
            ManagedInstance instance = new ManagedInstance(_className);
            Dictionary<string, string> stored = device.Read(d => d.Instances.TryGetValue(Key, out Dictionary<string, string> p) ? new Dictionary<string, string>(p) : null);
            Match selector = Regex.Match(_selector, @"(\w+)\s*=\s*'([^']*)'");
            if (stored == null && _selector.Length > 0 && !IsSingleton(selector))
            {
                throw new ManageabilityException("Instance not found: " + this);
            }
            if (selector.Success)
            {
                instance.Properties[selector.Groups[1].Value] = selector.Groups[2].Value;
            }
            if (_className == "CIM_SoftwareIdentity")
            {
                instance.Properties["VersionString"] = device.Read(d => d.FirmwareVersion);
            }
            if (_className == "IPS_HostBasedSetupService")
            {
                instance.Properties["ConfigurationNonce"] = device.Read(d => d.ConfigurationNonce);
            }
            if (_className == "AMT_GeneralSettings")
            {
                instance.Properties["DigestRealm"] = device.Read(d => d.DigestRealm);
            }
            foreach (KeyValuePair<string, string> pair in stored ?? new Dictionary<string, string>())
            {
                instance.Properties[pair.Key] = pair.Value;
            }
            return instance;
        }

        /// <summary>
        /// Services and settings the firmware always carries (all but alarm occurrences).
        /// </summary>
        private bool IsSingleton(Match selector)
        {
            return _className != "IPS_AlarmClockOccurrence" && selector.Success;
        }

        public void Put(IManagedInstance instance)
        {
            Dictionary<string, string> properties = ((ManagedInstance)instance).Properties.ToDictionary(p => p.Key, p => p.Value?.ToString());
            _connection.Device().Change(d => d.Instances[Key] = properties);
        }

        public void Delete()
        {
            AmtDevice device = _connection.Device();
            if (!device.Read(d => d.Instances.ContainsKey(Key)))
            {
                throw new ManageabilityException("Instance not found: " + this);
            }
            device.Change(d => d.Instances.Remove(Key));
        }

        public ManagedReferenceEnumerator Enumerate(object filter, object options)
        {
            AmtDevice device = _connection.Device();
            List<IWsmanItem> items = device.Read(d => d.Instances
                .Where(i => i.Key.StartsWith(_className + "|"))
                .Select(i =>
                {
                    ManagedInstance instance = new ManagedInstance(_className);
                    foreach (KeyValuePair<string, string> pair in i.Value)
                    {
                        instance.Properties[pair.Key] = pair.Value;
                    }
                    return (IWsmanItem)new WsmanItem(instance);
                })
                .ToList());
            return new ManagedReferenceEnumerator(items);
        }

        public IManagedInstance CreateMethodInput(string method)
        {
            return new ManagedInstance(method + "_INPUT") { Method = method };
        }

        /// <summary>
        /// Runs a method of the service on the device; ReturnValue 0 is success.
        /// </summary>
        public IManagedInstance InvokeMethod(IManagedInstance input)
        {
            AmtDevice device = _connection.Device();
            ManagedInstance call = (ManagedInstance)input;
            ManagedInstance output = new ManagedInstance(call.Method + "_OUTPUT");
            string returnValue = "0";
            switch (call.Method)
            {
                case "AddAlarm":
                    string id = call.Properties.TryGetValue("InstanceID", out object alarmId) ? alarmId.ToString() : "Alarm" + Guid.NewGuid().ToString("N");
                    Dictionary<string, string> alarm = call.Properties.ToDictionary(p => p.Key, p => p.Value?.ToString());
                    device.Change(d => d.Instances[$"IPS_AlarmClockOccurrence|InstanceID='{id}'"] = alarm);
                    break;
                case "RequestPowerStateChange":
                    int state = int.Parse(call.Properties["PowerState"].ToString());
                    string power = state switch
                    {
                        2 or 5 or 9 or 10 or 14 => "On",
                        3 or 4 => "Sleep",
                        7 => "Hibernate",
                        6 or 8 or 12 => "Off",
                        _ => null
                    };
                    if (power == null)
                    {
                        returnValue = "2";
                    }
                    else if (power == "On")
                    {
                        device.Boot();
                    }
                    else
                    {
                        device.Change(d => d.PowerState = power);
                    }
                    break;
                case "SetAdminAclEntryEx":
                    device.Change(d => d.Instances["AMT_AuthorizationService|AdminAclEntry"] = new Dictionary<string, string>
                    {
                        ["Username"] = call.Properties["Username"]?.ToString(),
                        ["DigestPassword"] = call.Properties["DigestPassword"]?.ToString()
                    });
                    break;
                default:
                    Dictionary<string, string> arguments = call.Properties.ToDictionary(p => p.Key, p => p.Value is IManagedReference[] refs ? string.Join(";", refs.Select(r => r.ToString())) : p.Value?.ToString());
                    device.Change(d => d.Instances[Key + "|" + call.Method] = arguments);
                    break;
            }
            output.Properties["ReturnValue"] = returnValue;
            return output;
        }
    }

    public class ManagedReferenceEnumerator : IEnumerable<IWsmanItem>
    {
        private readonly List<IWsmanItem> _items;

        internal ManagedReferenceEnumerator(List<IWsmanItem> items)
        {
            _items = items;
        }

        public IEnumerator<IWsmanItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
