namespace welreTix.netcore.Data
{
    /// <summary>
    /// State of a pending Windows update deployment.
    /// </summary>
    public enum WindowsUpdateDeploymentState
    {
        Pending,
        Installing,
        WaitingForReboot,
        Verifying,
        Completed,
        Failed
    }
}
