namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Outcome of saving a transferred file: written (Yes), not written (No), already there (Exist), or an overwrite that was cancelled.
    /// </summary>
    public enum EventChange
    {
        No,
        Yes,
        Exist,
        RewriteCanceled
    }
}
