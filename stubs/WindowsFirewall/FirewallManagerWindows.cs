// Stand-in for the firewall helper library's manager: the Windows firewall through its COM API
// (HNetCfg.FwPolicy2 / HNetCfg.FWRule). Where that API is missing (not Windows), Instance is null.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.FireWall.Objects
{
    public sealed class FirewallManagerWindows : IFirewall
    {
        private const int DirectionInbound = 1;

        private static readonly Lazy<FirewallManagerWindows> _instance = new(Create);

        private readonly dynamic _policy;

        private FirewallManagerWindows(object policy)
        {
            _policy = policy;
        }

        public static IFirewall Instance => _instance.Value;

        private static FirewallManagerWindows Create()
        {
            Type policyType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("HNetCfg.FwPolicy2") : null;
            return policyType == null ? null : new FirewallManagerWindows(Activator.CreateInstance(policyType));
        }

        public ICollection<IFirewallRule> Rules => new FirewallRuleCollection(_policy);

        public IFirewallProfile[] Profiles
        {
            get
            {
                int active = (int)_policy.CurrentProfileTypes;
                return System.Enum.GetValues<FirewallProfiles>()
                    .Select(x => (IFirewallProfile)new FirewallProfile(x, (active & (int)x) != 0))
                    .ToArray();
            }
        }

        public IFirewallRule CreatePortRule(FirewallProfiles profiles, string name, FirewallAction action, ushort portNumber, FirewallProtocol protocol)
        {
            dynamic rule = NewRule(profiles, name, action);
            rule.Protocol = (int)protocol;
            rule.LocalPorts = portNumber.ToString();
            _policy.Rules.Add(rule);
            return new FirewallRule(rule);
        }

        public IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename)
        {
            dynamic rule = NewRule(profiles, name, action);
            rule.ApplicationName = filename;
            _policy.Rules.Add(rule);
            return new FirewallRule(rule);
        }

        private static dynamic NewRule(FirewallProfiles profiles, string name, FirewallAction action)
        {
            dynamic rule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = name;
            rule.Action = (int)action;
            rule.Direction = DirectionInbound;
            rule.Profiles = (int)profiles;
            rule.Enabled = true;
            return rule;
        }

        private sealed class FirewallProfile : IFirewallProfile
        {
            public FirewallProfile(FirewallProfiles type, bool isActive)
            {
                Type = type;
                IsActive = isActive;
            }

            public FirewallProfiles Type { get; }

            public bool IsActive { get; }
        }

        private sealed class FirewallRule : IFirewallRule
        {
            public FirewallRule(dynamic rule)
            {
                ComRule = rule;
            }

            public dynamic ComRule { get; }

            public string Name => (string)ComRule.Name;

            public ushort[] RemotePorts => ParsePorts((string)ComRule.RemotePorts);

            public FirewallProtocol Protocol => (FirewallProtocol)(int)ComRule.Protocol;

            public bool IsEnable => (bool)ComRule.Enabled;

            public FirewallAction Action => (FirewallAction)(int)ComRule.Action;

            public string ApplicationName => (string)ComRule.ApplicationName;

            /// <summary>
            /// "*" or ranges give no single ports; "80,443" gives both.
            /// </summary>
            private static ushort[] ParsePorts(string ports) =>
                (ports ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(x => ushort.TryParse(x, out ushort port) ? (ushort?)port : null)
                    .Where(x => x.HasValue)
                    .Select(x => x.Value)
                    .ToArray();
        }

        /// <summary>
        /// The live rule list of the policy: reads enumerate it, Add and Remove change it.
        /// </summary>
        private sealed class FirewallRuleCollection : ICollection<IFirewallRule>
        {
            private readonly dynamic _policy;

            public FirewallRuleCollection(dynamic policy)
            {
                _policy = policy;
            }

            public int Count => (int)_policy.Rules.Count;

            public bool IsReadOnly => false;

            public void Add(IFirewallRule item) => _policy.Rules.Add(((FirewallRule)item).ComRule);

            public bool Remove(IFirewallRule item)
            {
                if (!Contains(item))
                {
                    return false;
                }
                _policy.Rules.Remove(item.Name);
                return true;
            }

            public bool Contains(IFirewallRule item) => this.Any(x => x.Name == item.Name);

            public void Clear() => throw new NotSupportedException();

            public void CopyTo(IFirewallRule[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);

            public IEnumerator<IFirewallRule> GetEnumerator()
            {
                foreach (dynamic rule in _policy.Rules)
                {
                    yield return new FirewallRule(rule);
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
