namespace welreTix.netcore.Data
{
    /// <summary>
    /// Portal a device is assigned through.
    /// </summary>
    public enum PortalEnum
    {
        welreTix,
        Reseller
    }
}
