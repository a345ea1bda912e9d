/*
 * Account records: Users holds a login with domain, admin and autologin flags and several password
 * fields, while UsersForDevice ties a login to a device. Its Password field doubles as JSON text
 * that GetSnmp turns into an SnmpClass with SNMPv3 security settings.
 */
using welreTix.netcore.Controller.Recognizer.SNMP;
using Newtonsoft.Json;
using System;
using System.Security.Policy;

namespace welreTix.netcore.Data
{
    public class SnmpClass
    {
        /// <summary>
        /// Auth=SHA1, priv: AES
        /// Auth=SHA1, priv: DES
        /// Auth=MD5, priv: DES
        /// Auth=MD5, priv: AES
        /// </summary>
        public SNMPV3Security SecType { get; set; }
        public string Password { get; set; }
        public string Phrase { get; set; }
        /// <summary>
        /// Flag for the privacy algorithm choice, beside SecType, which lists the SHA1/MD5 and
        /// AES/DES combinations.
        /// </summary>
        public bool IsAes { get; set; }
        public string SNMPV3AuthenticationProviderType { get; set; }
    }

    public class UsersForDevice
    {
        public Guid Id { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public Guid DeviceId { get; set; }
        public SnmpClass GetSnmp()
        {
            try
            {
                // A null Password, malformed JSON or a type mismatch all end in the catch and
                // return null, so callers must check for null instead of catching.
                var snmp = JsonConvert.DeserializeObject<SnmpClass>(Password);
                return snmp;
            }
            catch
            {
                return null;
            }
        }
    }

    public class Users
    {
        public Guid Id { get; set; }
        public string LoginName { get; set; }
        public string DomainName { get; set; }
        public bool IsAdmin { get; set; }
        public string Password { get; set; }
        public string OldPassword { get; set; }
        public string BackupPassword { get; set; }
        public bool HasAutologin { get; set; }
        public bool PasswordIsCrypted { get; set; }
    }
}
