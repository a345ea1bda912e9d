/*
 * An internal class with no fields, methods or constructor, visible only inside its assembly.
 */
using System.Net.NetworkInformation;

namespace welreTix.netcore.Listener.WebSocketStreamingFolder
{
    internal class BaseDeviceClient
    {

    }
}
