namespace welreTix.netcore.Data
{
    /// <summary>
    /// Depth of a network inventory scan.
    /// </summary>
    public enum NetworkInventoryType
    {
        FastScan,
        FullScan
    }
}
