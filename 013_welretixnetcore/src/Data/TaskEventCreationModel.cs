/*
 * Holds the input for creating a task event; it lacks the event id and creation date that
 * TaskEventDto has. SubExtentionText, EventReferenceId and UserName are optional.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class TaskEventCreationModel
    {
        public Guid RefTaskId { get; set; }
        public Guid UserId { get; set; }
        public TaskEventType TaskEventType { get; set; }
        public int TaskEventSubType { get; set; }
        public string? SubExtentionText { get; set; }
        public Guid? EventReferenceId { get; set; }
        public string? UserName { get; set; }
    }
}
