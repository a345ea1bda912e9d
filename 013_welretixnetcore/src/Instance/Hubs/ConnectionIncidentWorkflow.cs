using welreTix.netcore.Data;

namespace welreTix.netcore.Instance.Hubs
{
    /// <summary>
    /// Keeps the receiver state the hub connection was set up with (GlobalData.CheckConnection).
    /// </summary>
    internal class ConnectionIncidentWorkflow
    {
        internal HubInitState State { get; }

        internal ConnectionIncidentWorkflow(HubInitState state)
        {
            State = state;
        }
    }
}
