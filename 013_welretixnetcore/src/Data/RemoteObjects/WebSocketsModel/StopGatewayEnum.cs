namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    /// <summary>
    /// State the gateway socket is told to change to.
    /// </summary>
    public enum StopGatewayEnum
    {
        OnWork,
        OnHold,
        OnStop,
        OnRestart,
        OnOnline,
        OnOffline,
        OnChangeGateway
    }
}
