/*
 * Two records tying a device or order to a reseller and customer: BaseDeviceResellerMappingDto
 * adds a DeviceId and ForceUpdate flag, and AssigmentModel adds a PortalEnum and OrderPositionID;
 * in both, the customer group is optional.
 */
using System;

namespace welreTix.netcore.Data
{
    public class BaseDeviceResellerMappingDto
    {
        public Guid DeviceId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid? CustomerGroupId { get; set; }
        public string MandantId { get; set; }
        public bool ForceUpdate { get; set; }
    }
    public class AssigmentModel
    {
        public PortalEnum Portal { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid? CustomerGroupId { get; set; }
        public string MandantID { get; set; }
        public Guid OrderPositionID { get; set; }
    }
}
