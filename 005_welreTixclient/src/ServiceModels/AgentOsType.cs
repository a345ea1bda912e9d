namespace welreTix.client.ServiceModels
{
    public enum AgentOsType
    {
        MacOS,
        Linux,
        Windows,
        Windows10,
    }

    public enum AgentRuntimeType
    {
        None,
        x86,
        x64,
    }
}
