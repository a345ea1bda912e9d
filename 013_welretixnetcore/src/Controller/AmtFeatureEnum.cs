namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Feature that AMTController.DoAmtAction applies through the AMT helper tool.
    /// </summary>
    public enum AmtFeatureEnum
    {
        SetWifiProfile,
        AlarmClock,
        SetNextBootSource
    }
}
