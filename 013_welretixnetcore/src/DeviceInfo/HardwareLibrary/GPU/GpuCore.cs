using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU;

/// <summary>
/// One graphics processor of a card; reports its values and is closed with its card.
/// </summary>
internal class GpuCore
{
    internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

    internal virtual object GetReport()
    {
        return Values;
    }

    internal virtual void Close()
    {
        Values.Clear();
    }
}
