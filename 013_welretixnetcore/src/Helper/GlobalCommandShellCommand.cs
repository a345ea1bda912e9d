namespace welreTix.netcore.Helper
{
    /// <summary>
    /// Shell commands the system operation helpers run on an ISO image.
    /// </summary>
    public enum GlobalCommandShellCommand
    {
        Mount,
        Dismount
    }
}
