/*
 * Stores the card name and makes one control-create call, keeping its status; an exception from
 * the call is ignored, leaving the status at its default.
 */
using static welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api.AtiAdlxx;
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU;

internal class IntelGpus : IGraphicCard
{
    private readonly ADLStatus _status;

    public IntelGpus(string name)
    {
        Name = name;
        try
        {
            _status = ADL_Main_Control_Create(1);
        }
        catch (Exception)
        {
        }
    }
}
