namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    /// <summary>
    /// The gateway role of this agent as a running deployment sees it.
    /// </summary>
    public class DeploymentGatewayAgent
    {
        /// <summary>
        /// True while this device serves as a gateway that other devices are connected to; a
        /// deployment then gives way.
        /// </summary>
        public bool SearchGatewayUsage(CancellationToken ct)
        {
            if (ct.IsCancellationRequested || !GlobalData.IsGateway || GlobalData.GatewaySocket?.Connections == null)
                return false;

            return GlobalData.GatewaySocket.Connections.Any(x => x.Sockets != null && x.Sockets.Count > 0);
        }
    }
}
