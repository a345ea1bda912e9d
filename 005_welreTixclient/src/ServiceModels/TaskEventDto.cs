using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A device event as the backend returns it; TaskEventSubType holds a DeviceTaskEventSubType.
    /// </summary>
    public class TaskEventDto
    {
        public Guid TaskEventId { get; set; }
        public Guid RefTaskId { get; set; }
        public Guid UserId { get; set; }
        public TaskEventType TaskEventType { get; set; }
        public int TaskEventSubType { get; set; }
        public string SubExtentionText { get; set; }
        public Guid? EventReferenceId { get; set; }
        public DateTimeOffset Creationdate { get; set; }
        public string UserName { get; set; }
    }
}
