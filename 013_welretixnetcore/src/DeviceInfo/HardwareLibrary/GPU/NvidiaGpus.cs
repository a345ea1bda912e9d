/*
 * Fills the GPU list for one NVIDIA card and closes the management library on close. On Windows it
 * checks NvAPI preconditions, initializes NvidiaML and walks display handles, adding each physical
 * GPU reachable from them. On other systems it only initializes NvidiaML and adds no GPUs.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api;
using static welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api.NvApi;
using System;
using System.Collections.Generic;
using NvidiaML = welreTix.netcore.DeviceInfo.HardwareLibrary.GPU.Api.NvidiaML;
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.GPU;
using welreTix.netcore;

internal class NvidiaGpus : IGraphicCard
{
    public string Name { get; }

    public NvidiaGpus(string name)
    {
        Name = name;
        if (GlobalData.CurrentOS == GlobalData.OS.Windows)
        {
            // A failed version query, a missing enumeration entry point or a failed enumeration
            // each throws with the card name.
            if (NvApi.NvAPI_GetInterfaceVersionString(out string _) == NvStatus.OK)
            {
                // Only this enumeration's status is acted on; GPUs are collected from the display
                // walk below.
                NvPhysicalGpuHandle[] nvGPUHandle = new NvPhysicalGpuHandle[64];
                if (NvApi.NvAPI_EnumPhysicalGPUs != null)
                {
                    int count;
                    if (NvApi.NvAPI_EnumPhysicalGPUs(nvGPUHandle, out count) == NvStatus.OK)
                    {
                        // If NvidiaML fails to start, no GPUs are added and nothing is thrown.
                        if (NvidiaML.Initialize())
                        {
                            IDictionary<NvPhysicalGpuHandle, NvDisplayHandle> gpuByDisplay = new Dictionary<NvPhysicalGpuHandle, NvDisplayHandle>();
                            NvStatus status;
                            int displayIndex = 0;
                            // Runs at least once and stops at the first display index that does
                            // not return OK.
                            do
                            {
                                NvDisplayHandle displayHandle = new NvDisplayHandle();
                                status = NvApi.NvAPI_EnumNvidiaDisplayHandle(displayIndex, ref displayHandle);
                                displayIndex++;
                                if (status == NvStatus.OK)
                                {
                                    NvPhysicalGpuHandle[] nvGPUHandles = new NvPhysicalGpuHandle[64];
                                    uint gpuCount;
                                    // A display whose GPU query fails is skipped and the walk
                                    // continues.
                                    if (NvApi.NvAPI_GetPhysicalGPUsFromDisplay(displayHandle, nvGPUHandles, out gpuCount) == NvStatus.OK)
                                    {
                                        for (int i = 0; i < gpuCount; i++)
                                        {
                                            // A GPU reached from several displays is added once,
                                            // with its first display: a GPU on displays 0 and 1 is
                                            // recorded at display 0.
                                            if (!gpuByDisplay.ContainsKey(nvGPUHandles[i]))
                                            {
                                                // The dictionary count before insertion numbers GPUs
                                                // 0, 1, 2 in discovery order.
                                                Gpus.Add(new NvidiaGPU(gpuByDisplay.Count, nvGPUHandles[i], displayHandle));
                                                gpuByDisplay.Add(nvGPUHandles[i], displayHandle);
                                            }
                                        }
                                    }
                                }
                            } while (status == NvStatus.OK);
                        }
                    }
                    else
                        throw new Exception("NVidia card " + name + " gpus enumeration not allow");
                }
                else
                    throw new Exception("NVidia card " + name + " gpus not available");
            }
            else
                throw new Exception("NVidia card " + name + " version ex");
        }
        else
            NvidiaML.Initialize();
    }

    internal override void Close()
    {
        // Per-GPU cleanup runs before NvidiaML is closed, and NvidiaML is closed on every
        // platform.
        base.Close();
        NvidiaML.Close();
    }
}
