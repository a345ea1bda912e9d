/*
 * Groups a BsiDeviceConfiguration with an enumerable of BSIQueElementDto items; neither starts
 * initialized.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class GetBsiQueElementsDto
    {
        public BsiDeviceConfiguration DeviceConfiguration { get; set; }
        public IEnumerable<BSIQueElementDto> QueElementDtos { get; set; }
    }
}
