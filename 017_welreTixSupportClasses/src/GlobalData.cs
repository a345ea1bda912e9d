/*
 * Keeps one shared PortsNameConverter, which the static constructor creates and loads before Ports
 * is first used.
 */
using welreTix.SupportClasses;
using welreTix.netcore.Data.ObjectConverter;
namespace welreTix.SupportClasses;
public static class GlobalData
{
    public static PortsNameConverter Ports { get; set; }
    static GlobalData()
    {
        Ports = new PortsNameConverter();
        Ports.Load();
    }
}
