namespace welreTix.netcore.Data
{
    /// <summary>
    /// How a deployment script is run.
    /// </summary>
    public enum DeploymentScriptExcecuteType
    {
        PowerShell,
        Cmd,
        Bash
    }
}
