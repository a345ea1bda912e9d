using Newtonsoft.Json;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.Recognizer.ServiceRecognizer
{
    internal partial class RecognizerFactory
    {
        /// <summary>
        /// The SNMPv3 users the backend handed for these devices (their SNMP limits in
        /// GlobalData.BasicDevicesToSearch), each with its security as the SnmpClass JSON GetSnmp reads.
        /// </summary>
        private List<UsersForDevice> GetPwds(Guid[] deviceIds)
        {
            var users = new List<UsersForDevice>();
            foreach (var device in (GlobalData.BasicDevicesToSearch ?? new List<DeviceToPing>()).Where(y => deviceIds.Contains(y.DeviceId)))
            {
                foreach (var user in device.Requests?.Snmps?.Where(y => y.Snmp != null).SelectMany(y => y.Snmp) ?? Enumerable.Empty<SnmpUserData>())
                {
                    var snmp = new SnmpClass
                    {
                        Password = user.Pwd,
                        Phrase = user.Phrase,
                        SecType = string.IsNullOrEmpty(user.Pwd) ? SNMPV3Security.NoAuthNoPriv : string.IsNullOrEmpty(user.Phrase) ? SNMPV3Security.AuthNoPriv : SNMPV3Security.AuthPriv,
                        IsAes = user.SnmpPrivacyProvider != SNMPV3PrivacyProvider.DES,
                        SNMPV3AuthenticationProviderType = user.SnmpProvider?.ToString()
                    };
                    users.Add(new UsersForDevice { Id = user.Id, DeviceId = device.DeviceId, LoginName = user.UserName, Password = JsonConvert.SerializeObject(snmp) });
                }
            }
            return users;
        }
    }
}
