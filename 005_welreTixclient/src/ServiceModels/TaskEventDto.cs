using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A device event as the backend returns it; TaskEventSubType holds a DeviceTaskEventSubType.
    /// </summary>
    public class TaskEventDto
    {
        public Guid RefTaskId { get; set; }
        public TaskEventType TaskEventType { get; set; }
        public int TaskEventSubType { get; set; }
        public string SubExtentionText { get; set; }
        public Guid? EventReferenceId { get; set; }
        public string UserName { get; set; }
    }
}
