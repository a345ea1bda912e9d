using welreTix.netcore.Data;

namespace welreTix.netcore.Client.Data
{
    /// <summary>
    /// Performs one step of a deployment's workflow on its ticket: the step is written to the
    /// ticket as a comment by the user the token belongs to.
    /// </summary>
    public class WorkflowProcess
    {
        public async Task<bool> PerformeStepAsync(Guid? ticketId, string token, int stepNumber)
        {
            if (!ticketId.HasValue)
                return false;

            var comment = await GlobalData.Connection.SendTicketComment(new CreateCommentDto
            {
                ReferenceId = ticketId.Value,
                Username = token,
                Content = $"Workflow step {stepNumber}"
            });

            return comment != null;
        }
    }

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
