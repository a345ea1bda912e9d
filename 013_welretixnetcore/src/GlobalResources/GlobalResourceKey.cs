namespace welreTix.netcore.GlobalResources
{
    /// <summary>
    /// Logical name of a global resource (an external URL or network location).
    /// </summary>
    public enum GlobalResourceKey
    {
        IsoCreatorDownloadPath,
        welreTixAgentPackagePath
    }
}
