namespace welreTix.netcore.Data
{
    /// <summary>
    /// Kind of agent package (same order as the updater).
    /// </summary>
    public enum AgentPackageType
    {
        zalriZaAgent,
        zalriZaGatewayFiles,
        zalriZaRustDesk,
        m4ALLISOCreator,
        m4ALLZTDBoot,
        m4ALLZTDBootFiles,
        zalriZaZTDEfiFile
    }
}
