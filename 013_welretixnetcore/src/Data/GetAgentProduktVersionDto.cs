/*
 * Combines package type, operating system and runtime enums, the same three that AgentVersionState
 * carries.
 */
using welreTix.netcore.Enum;

using static welreTix.netcore.GlobalData;

namespace welreTix.netcore.Data
{
    public class GetAgentProduktVersionDto
    {
        public AgentPackageType PackageType { get; set; }
        public AgentOsType OsType { get; set; }
        public AgentRuntimeType RuntimeTye { get; set; }
    }
}
