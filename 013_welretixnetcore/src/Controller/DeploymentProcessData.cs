/*
 * Pairs a deployment mapping, which may be null, with an integer DeploymentTicketProcess value.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    public class DeploymentProcessData
    {
        public DeploymentMappingDto? DeploymentMapping { get; set; }
        public int DeploymentTicketProcess { get; set; }
    }
}
