namespace welreTix.netcore.Data.Dto.Gateway
{
    /// <summary>
    /// Kind of gateway configuration; the ZTD worker runs only when both IZtdController entries
    /// are configured.
    /// </summary>
    public enum GatewayConfigurationType
    {
        Default,
        TimeTracking,
        IZtdControllerScriptLocation,
        IZtdControllerDisableKeypad
    }
}
