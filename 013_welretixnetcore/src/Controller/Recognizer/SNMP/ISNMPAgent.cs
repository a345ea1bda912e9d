/*
 * Enumerates SNMPv3 settings: authentication hash algorithms, privacy ciphers and the security
 * level combining them, plus a device base type whose zero default is None.
 */
namespace welreTix.netcore.Controller.Recognizer.SNMP
{
    public enum SNMPV3AuthenticationProvider
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    public enum SNMPV3PrivacyProvider
    {
        DES,
        AES,
        AES192,
        AES256
    }

    public enum SNMPV3Security
    {
        NoAuthNoPriv,
        AuthNoPriv,
        AuthPriv
    }

    public enum BaseType
    {
        None,
        Printer,
        Router,
        Switch
    }
}
