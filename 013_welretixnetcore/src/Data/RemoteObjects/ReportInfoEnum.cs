/*
 * Report info kinds Snmp, Onvif and Routing, numbered 0 to 2.
 */
namespace welreTix.netcore.Data.RemoteObjects
{
    public enum ReportInfoEnum
    {
        Snmp,
        Onvif,
        Routing
    }
}
