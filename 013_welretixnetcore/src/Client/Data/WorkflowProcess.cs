using welreTix.netcore.Data;

namespace welreTix.netcore.Client.Data
{
    /// <summary>
    /// Performs one step of a deployment's workflow on its ticket: the step is written to the
    /// ticket as a comment (the token is the workflow's own, not needed for the device's ticket).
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
                Content = $"Workflow step {stepNumber}"
            });

            return comment != null;
        }
    }
}
