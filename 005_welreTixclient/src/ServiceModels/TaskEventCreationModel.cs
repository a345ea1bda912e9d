using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A device event the client sends to the backend (AddDeviceEvent).
    /// </summary>
    public class TaskEventCreationModel
    {
        public Guid RefTaskId { get; set; }
        public TaskEventType TaskEventType { get; set; }
        public int TaskEventSubType { get; set; }
        public string SubExtentionText { get; set; }
        public Guid? EventReferenceId { get; set; }
        public string UserName { get; set; }
    }
}
