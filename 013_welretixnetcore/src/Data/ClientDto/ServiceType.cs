/*
 * Service kinds: Ssh is value 0, Snmp is value 1.
 */
namespace welreTix.netcore.Data.ClientDto
{
    public enum ServiceType
    {
        Ssh,
        Snmp
    }
}
