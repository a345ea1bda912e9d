namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Outcome of stopping a background session (AxHostController.StopAsync); anything but
    /// NoError is posted back as the error text.
    /// </summary>
    public enum StopEnum
    {
        NoError,
        NotRunning,
        Error
    }
}
