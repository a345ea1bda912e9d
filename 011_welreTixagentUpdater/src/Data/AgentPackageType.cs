/*
 * Names package kinds; each value's integer follows its declaration order.
 */
namespace welreTix.agent_Updater.Data
{
    public enum AgentPackageType
    {
        zalriZaAgent,
        zalriZaGatewayFiles,
        zalriZaRustDesk,
        m4ALLISOCreator,
        m4ALLZTDBoot,
    }
}
