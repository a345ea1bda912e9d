/*
 * Carries a task id, the ticket state to change it to, and a comment.
 */
using System;

namespace welreTix.netcore.Data
{
    public class ChanceDeviceTicketStateModel
    {
        public Guid TaskId { get; set; }
        public ChangedTicketState ChangedTaskState { get; set; }
        public string Comment { get; set; }
    }
}
