/*
 * Contract for components that return the screen data records of the device as a list.
 */
using welreTix.netcore.Data;
using System.Collections.Generic;

namespace welreTix.netcore.Interfaces
{
    interface IScreenInfoProvider
    {
        List<NewDeviceScreenDto> GetAllScreensData();
    }
}
