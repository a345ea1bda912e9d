namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Reachability of a watched device; IsNull marks a report without a state.
    /// </summary>
    public enum PowerState
    {
        Offline,
        Online,
        IsNull
    }
}
