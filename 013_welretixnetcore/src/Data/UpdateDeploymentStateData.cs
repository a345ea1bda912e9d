/*
 * Pairs a deployment mapping record with a device ticket state model in one payload.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.Data
{
    public class UpdateDeploymentStateData
    {
        public DeploymentMappingDto MappingData { get; set; }
        public ChanceDeviceTicketStateModel TicketData { get; set; }
    }
}
