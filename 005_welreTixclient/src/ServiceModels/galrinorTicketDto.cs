using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A device ticket as the backend returns it; CommentOpenVis is the list's open comment
    /// section.
    /// </summary>
    public class galrinorTicketDto : ObservableObject
    {
        private bool _commentOpenVis;

        public Guid TaskId { get; set; }
        public string Name { get; set; }

        public bool CommentOpenVis
        {
            get => _commentOpenVis;
            set => SetProperty(ref _commentOpenVis, value);
        }
    }

    /// <summary>
    /// The short form of a ticket in a change report.
    /// </summary>
    public class VeryShortTaskItemDto
    {
        public Guid TaskId { get; set; }
        public string Name { get; set; }
        public CurrentTaskState CurrentTaskState { get; set; }
    }

    /// <summary>
    /// What changed in the device's tickets since the last lookup.
    /// </summary>
    public class CheckDeviceTicketsResult
    {
        public bool HasNewChanges { get; set; }
        public bool HasNewComments { get; set; }
        public bool HasNewTickets { get; set; }
        public System.Collections.Generic.List<VeryShortTaskItemDto> NewChangedTickets { get; set; }
        public System.Collections.Generic.List<VeryShortTaskItemDto> NewCommentTickets { get; set; }
        public System.Collections.Generic.List<VeryShortTaskItemDto> NewTickets { get; set; }
    }

    /// <summary>
    /// Asks which of the device's tickets changed since LastLookup.
    /// </summary>
    public class CheckDeviceTicketRequestModel
    {
        public Guid DeviceId { get; set; }
        public Guid CustomerId { get; set; }
        public DateTimeOffset LastLookup { get; set; }
    }

    /// <summary>
    /// Changes who may access a ticket's device and when.
    /// </summary>
    public class ChangeDeviceTicketAccessState
    {
        public Guid TaskId { get; set; }
    }
}
