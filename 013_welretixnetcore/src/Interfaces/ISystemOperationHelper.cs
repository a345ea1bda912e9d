namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Platform operations (PowerShell/shell commands, ISO mounts, copies, agent MSI files); the
    /// platform helper is registered under it.
    /// </summary>
    public interface ISystemOperationHelper
    {
    }
}
