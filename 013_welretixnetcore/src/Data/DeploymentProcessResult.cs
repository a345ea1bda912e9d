/*
 * Tells whether a deployment succeeded, together with a comment about it.
 */
namespace welreTix.netcore.Data
{
    public class DeploymentProcessResult
    {
        public bool DeploymentResult { get; set; }
        public string DeploymentComment { get; set; }
    }
}
