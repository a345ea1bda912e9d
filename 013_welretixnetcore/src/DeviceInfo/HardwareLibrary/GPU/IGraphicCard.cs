/*
 * Holds the GPU cores of one graphics card, gathering each core's report into a list and closing
 * every core; subclasses may extend closing.
 */
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU;

internal class IGraphicCard
{
    internal List<GpuCore> Gpus = new List<GpuCore>();
    internal string Name { get; set; }

    internal List<object> GetReport()
    {
        List<object> keyValues = new List<object>();
        foreach (GpuCore gpu in Gpus)
            keyValues.Add(gpu.GetReport());
        return keyValues;
    }

    internal virtual void Close()
    {
        foreach (GpuCore gpu in Gpus)
            gpu.Close();
    }
}
