namespace welreTix.netcore.Client.Data
{
    /// <summary>
    /// One step of a deployment's workflow as the backend lists it.
    /// </summary>
    public class WorkflowStepsResponse
    {
        public Guid KlappsWorkflowStepsID { get; set; }
        public string KlappsWorkflowStepsBezeichnung { get; set; }
        public KlappsWorkflowSteps klappsWorkflowSteps { get; set; }
    }

    public class KlappsWorkflowSteps
    {
        public int KlappsWrkflStpNummer { get; set; }
    }

    /// <summary>
    /// Progress notification the progress hub passes on to the user.
    /// </summary>
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
