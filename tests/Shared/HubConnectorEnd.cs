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
    /// Disposes the connector, then its connection, so that neither is left to take the pushes of
    /// later tests.
    /// </summary>
    public static async Task EndAsync(this HubConnector hub)
    {
        await hub.DisposeAsync();
        await hub.connection.DisposeAsync();
    }
}
