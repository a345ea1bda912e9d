using welreTix.netcore.Controller;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.FireWall
{
    /// <summary>
    /// The Windows firewall rule that opens the gateway socket server's port (through FireWallManager).
    /// </summary>
    public class FirewallWindows
    {
        private readonly bool _isUdp;
        private int? _port;

        public FirewallWindows(bool isUdp)
        {
            _isUdp = isUdp;
        }

        public bool InsertPortRule(int port)
        {
            if (FireWallManager.AddRulePort(port, _isUdp))
            {
                _port = port;
                return true;
            }
            return false;
        }

        public bool RemovePortRule()
        {
            if (_port == null)
                return true;
            var removed = FireWallManager.RemoveRuleAndPort(_port.Value, _isUdp);
            if (removed)
                _port = null;
            return removed;
        }
    }
}
