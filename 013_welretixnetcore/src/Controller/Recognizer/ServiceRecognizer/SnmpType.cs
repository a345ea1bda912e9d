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
