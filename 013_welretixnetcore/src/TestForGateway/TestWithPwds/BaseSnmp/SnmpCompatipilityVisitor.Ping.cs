using System.Net.NetworkInformation;

namespace welreTix.netcore.TestForGateway.TestWithPwds.BaseSnmp
{
    internal partial class SnmpCompatipilityVisitor
    {
        /// <summary>
        /// True while the device does not answer a ping: then Init leaves the probe for a later
        /// call; a device that answers is probed at once.
        /// </summary>
        private bool TryToRestart(string ip)
        {
            try
            {
                using (var ping = new Ping())
                {
                    var reply = ping.Send(ip, 6000);
                    return reply == null || reply.Status != IPStatus.Success;
                }
            }
            catch
            {
                return true;
            }
        }
    }
}
