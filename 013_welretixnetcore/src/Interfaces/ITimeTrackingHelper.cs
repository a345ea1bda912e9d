namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// The time-tracking (attendance reader) worker.
    /// </summary>
    public interface ITimeTrackingHelper
    {
        void Stop();
    }
}
