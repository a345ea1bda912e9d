/*
 * Pairs an integer result code, zero unless set, with message text.
 */
namespace welreTix.netcore.Controller.DeploymentControllerHelper
{
    public class ReturnInfo {
        public int ReturnCode = 0;
        public string ReturnText;
    }
}
