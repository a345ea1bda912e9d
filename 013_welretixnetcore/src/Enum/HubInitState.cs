namespace welreTix.netcore.Data
{
    /// <summary>
    /// Which hub handlers are registered when the hub connection starts.
    /// </summary>
    public enum HubInitState
    {
        None,
        All,
        WithTask,
        WithRest,
        WithDeployment,
        Only_DEVENTS,
        Only_DEPLOYMENTS,
        EVENTS_And_DEPLOYMENTS_Only
    }
}
