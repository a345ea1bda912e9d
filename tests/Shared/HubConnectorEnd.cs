// Test helper: ends a hub connection of a test for good.
using welreTix.netcore.Instance.Hubs.DataConnectors;

namespace welreTix.Tests;

public static class HubConnectorEnd
{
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
