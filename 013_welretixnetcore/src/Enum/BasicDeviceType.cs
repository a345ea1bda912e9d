namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of basic (non agent) device (same order as the timetracking library).
    /// </summary>
    public enum BasicDeviceType
    {
        Router,
        Switch,
        Printer,
        Phone,
        PhoneBox,
        DockingStation,
        Monitor,
        Mice,
        Keyboard,
        Other,
        AXISCamera,
        SensorTemperatur,
        PhoneScanner,
        NordicIDReader,
        OtherTerminal,
        SecurepointUTM,
        SophosUTM
    }
}
