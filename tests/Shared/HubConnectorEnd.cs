// Test helper: starts a hub connection of a test so that pushes reach it, and ends it for good.
using welreTix.netcore.Instance.Hubs.DataConnectors;

namespace welreTix.Tests;

public static class HubConnectorEnd
{
    /// <summary>
    /// Starts the connector and waits until the stand-in has its first call (TestWrapper): the stand-in
    /// takes calls only once the connection is in its hub group, so a push made after that reaches it.
    /// </summary>
    public static async Task<bool> StartHeardAsync(this HubConnector hub, BackendFixture backend)
    {
        var mark = backend.Mark();
        return await hub.Start(false) && backend.WaitReceived("hubs/development/TestWrapper", mark).Count > 0;
    }

    /// <summary>
    /// Disposes the connector, then its connection: the connector's Closed handler starts a stopped
    /// connection again after 30 s, which would then also take the pushes of later tests; a disposed
    /// connection can't start.
    /// </summary>
    public static async Task EndAsync(this HubConnector hub)
    {
        await hub.DisposeAsync();
        await hub.connection.DisposeAsync();
    }
}
