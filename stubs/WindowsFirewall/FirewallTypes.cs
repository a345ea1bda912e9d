// Stand-in for the firewall helper library's types (IFirewall, IFirewallRule, IFirewallProfile and
// their enums), with the members 013's FireWallManager calls.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.FireWall.Objects
{
    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    public enum FirewallAction
    {
        Block = 0,
        Allow = 1
    }

    /// <summary>
    /// IP protocol numbers, as the Windows firewall stores them.
    /// </summary>
    public enum FirewallProtocol
    {
        TCP = 6,
        UDP = 17,
        Any = 256
    }

    public interface IFirewall
    {
        ICollection<IFirewallRule> Rules { get; }

        IFirewallProfile[] Profiles { get; }

        /// <summary>
        /// Adds an inbound rule for a local port and returns it.
        /// </summary>
        IFirewallRule CreatePortRule(FirewallProfiles profiles, string name, FirewallAction action, ushort portNumber, FirewallProtocol protocol);

        /// <summary>
        /// Adds an inbound rule for a program and returns it.
        /// </summary>
        IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename);
    }

    public interface IFirewallRule
    {
        string Name { get; }

        ushort[] RemotePorts { get; }

        FirewallProtocol Protocol { get; }

        bool IsEnable { get; }

        FirewallAction Action { get; }

        string ApplicationName { get; }
    }

    public interface IFirewallProfile
    {
        FirewallProfiles Type { get; }

        bool IsActive { get; }
    }
}
