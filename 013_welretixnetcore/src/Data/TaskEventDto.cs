/*
 * Describes a stored task event: its own id, the task it refers to, the user, the event type and
 * integer subtype, optional text, reference and user name, and a creation timestamp with offset.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class TaskEventDto
    {
        public Guid TaskEventId { get; set; }
        public Guid RefTaskId { get; set; }
        public Guid UserId { get; set; }
        public TaskEventType TaskEventType { get; set; }
        public int TaskEventSubType { get; set; }
        public string? SubExtentionText { get; set; }
        public Guid? EventReferenceId { get; set; }
        public DateTimeOffset Creationdate { get; set; }
        public string? UserName { get; set; }
    }
}
