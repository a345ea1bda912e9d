namespace welreTix.netcore.Data
{
    /// <summary>
    /// TPM state flags.
    /// </summary>
    [System.Flags]
    public enum TpmStatus
    {
        None = 0,
        Enabled = 1,
        Activated = 2,
        Owned = 4,
        Ready = 8
    }
}
