namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Power state that AMTController.ChangePowerState hands to the AMT helper tool by name; the
    /// names and values are those of the tool's own PowerState.
    /// </summary>
    public enum PowerState
    {
        Other = 1,
        On = 2,
        LightSleep = 3,
        DeepSleep = 4,
        SoftPowerCycle = 5,
        HardOff = 6,
        Hibernate = 7,
        SoftOff = 8,
        HardPowerCycle = 9,
        MasterBusReset = 10,
        DiagnosticInterrupt = 11,
        GracefulOff = 12,
        GracefulReset = 14
    }
}
