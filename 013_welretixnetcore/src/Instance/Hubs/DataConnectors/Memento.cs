namespace welreTix.netcore.DataLogs
{
    /// <summary>
    /// Keeps when the deployment queue last received an indexed job (DeploymentQueue holds one).
    /// </summary>
    internal class Memento
    {
        internal DateTime DateTime { get; set; }
    }
}
