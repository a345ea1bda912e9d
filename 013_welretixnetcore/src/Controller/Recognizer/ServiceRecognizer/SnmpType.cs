// Files that import welreTix.netcore.Controller.Recognizer name this enum ServiceRecognizer.SnmpType.
global using ServiceRecognizer = welreTix.netcore.Controller.Recognizer.ServiceRecognizer;

namespace welreTix.netcore.Controller.Recognizer.ServiceRecognizer
{
    /// <summary>
    /// SNMP operation kinds; None means no operation is set.
    /// </summary>
    public enum SnmpType
    {
        None,
        Get,
        Walk,
        Trap,
        Inform
    }
};
