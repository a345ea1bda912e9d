using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Self-protecting device (SPD): keeps the device's emergency-plan trigger from the server in
    /// GlobalData.CurrentEmergencyPlanTrigger.
    /// </summary>
    public class SpdController
    {
        private readonly ILogger _logger;

        public SpdController(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Fetches the trigger when none is held yet, or always with force. Runs in the background;
        /// a failure is logged and the old trigger stays.
        /// </summary>
        public void InitSpdEventwatcher(bool force)
        {
            if (GlobalData.CurrentEmergencyPlanTrigger != null && !force)
            {
                return;
            }
            _ = Task.Run(async () =>
            {
                try
                {
                    var trigger = await GlobalData.Connection.GetEmergencyPlanTrigger();
                    if (trigger != null)
                    {
                        GlobalData.CurrentEmergencyPlanTrigger = trigger;
                        _logger.LogInformation("InitSpdEventwatcher: trigger " + trigger.TriggerType + ", active " + trigger.IsActive);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("InitSpdEventwatcher: " + ex.Message);
                }
            });
        }
    }
}
