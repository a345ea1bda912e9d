namespace welreTix.netcore.DataLogs
{
    /// <summary>
    /// Keeps a saved state of the deployment queue (DeploymentQueue holds one).
    /// </summary>
    internal class Memento
    {
    }
}
