namespace welreTix.netcore.Controller.ProcessService
{
    /// <summary>
    /// How owned processes are launched; the multi-instance process service is registered under it.
    /// </summary>
    public interface IProcessLaunchModeService
    {
    }
}
