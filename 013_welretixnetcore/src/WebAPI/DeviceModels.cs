/*
 * Plain data-transfer classes with no behaviour: request bodies for a device login challenge, the
 * token and session sent back to a client, the input for creating a device-bound ticket, and the
 * ticket and task shapes returned. galrinorTicketDto extends TaskItemDto with hardware, customer
 * and access fields, so one object carries both the general task data and the device data. Nothing
 * here validates or links values; an unset Guid stays Guid.Empty and an unset reference property
 * stays null until a caller or serializer fills it.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Data.ClientDto;

namespace welreTix.netcore.WebAPI
{
    /// <summary>
    /// Repeats the three fields of DeviceLoginChallenge and adds a second hash and three ids, but
    /// the two classes are not related by inheritance, so a change to one must be made to the other
    /// by hand.
    /// </summary>
    public class CheckDeviceLoginChallenge
    {
        public Guid DeviceID { get; set; }
        public string AuthHash { get; set; }
        public string DoubleCheckAuthHash { get; set; }
        public string CurrentLoggedInDeviceUser { get; set; }
        /// <summary>
        /// new Guid() is the all-zero Guid, the same default a Guid property gets without an
        /// initializer, so these three initializers change nothing; a request that omits the ids
        /// leaves Guid.Empty.
        /// </summary>
        public Guid MandantId { get; set; } = new Guid();
        public Guid ResellerId { get; set; } = new Guid();
        public Guid CustomerId { get; set; } = new Guid();
    }

    public class DeviceLoginChallenge
    {
        public Guid DeviceID { get; set; }
        public string AuthHash { get; set; }
        public string CurrentLoggedInDeviceUser { get; set; }
    }

    /// <summary>
    /// Expiration is a plain DateTime with no offset, unlike the DateTimeOffset values on the
    /// ticket classes.
    /// </summary>
    public  class TokenResponse
    {
        public SessionDto Session { get; set; }
        public DateTime Expiration { get; set; }
        public bool FirstLogin { get; set; }
        public bool PasswordReset { get; set; }
    }

    public  class SessionDto
    {
        public Guid AccountId { get; set; }
        public string CurrentPosition { get; set; }
        /// <summary>
        /// Both timestamps are nullable, so a session may carry neither of them.
        /// </summary>
        public DateTime? LastActivity { get; set; }
        public DateTime? LastLogIn { get; set; }
        /// <summary>
        /// One channel string per client platform; any of the three may be null.
        /// </summary>
        public string NotificationChannelDroid { get; set; }
        public string NotificationChanneliOS { get; set; }
        public string NotificationChannelUWP { get; set; }
        public SessionState Status { get; set; }
        public string Token { get; set; }
        public string TwoLetterISOLanguageName { get; set; }
    }

    /// <summary>
    /// Several names here differ in case from the matching TaskItemDto members, which matters to
    /// case-sensitive mappers: PlannedStartdate and PlannedStartDate, Enddate and EndDate,
    /// CreatorID and CreatorId.
    /// </summary>
    public class CreateDeviceTicketDto
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid UserId { get; set; }
        public Guid GroupId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid CustomerGroupId { get; set; }
        public DateTimeOffset? PlannedStartdate { get; set; }
        public DateTimeOffset? Enddate { get; set; }
        /// <summary>
        /// Priority, Severity, Urgency and Impact are plain ints with no range enforced here.
        /// </summary>
        public int Priority { get; set; }
        public int Severity { get; set; }
        public int Urgency { get; set; }
        public int Impact { get; set; }
        public Guid CreatorID { get; set; }
        public string Creator { get; set; }
        public bool Import { get; set; }
        public int EstimatedHours { get; set; }
        public Guid HardwareId { get; set; }
        /// <summary>
        /// ReferenceHardwareID here and ReferenceHardwareId on galrinorTicketDto differ only in case,
        /// which matters to case-sensitive mappers.
        /// </summary>
        public Guid ReferenceHardwareID { get; set; }
        public string DeviceUser { get; set; }
        public DateTimeOffset? AccessFrom { get; set; }
        public DateTimeOffset? AccessTo { get; set; }
        public AccessType AccessState { get; set; }
        public TicketCategory TicketCategory { get; set; }
        public string UserReferenceMapping { get; set; }
        public string UserDefinedCreatorName { get; set; }
        public string WarningType { get; set; }
        public string Annotation { get; set; }
        public CurrentTaskState CurrentState { get; set; }
        /// <summary>
        /// NotificationType, NotificationTypeAddition and Annotation have no counterpart on
        /// galrinorTicketDto or TaskItemDto, so they are not carried across by name.
        /// </summary>
        public Data.TicketCustomNotificationType NotificationType { get; set; }
        public string NotificationTypeAddition { get; set; }
    }

    /// <summary>
    /// Inherits every TaskItemDto member, so a serialized ticket holds the base task fields plus
    /// these.
    /// </summary>
    public class galrinorTicketDto : TaskItemDto
    {
        public Guid HardwareId { get; set; }
        public Guid ReferenceHardwareId { get; set; }
        public string NodeId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid CustomerGroupId { get; set; }
        public string DeviceUser { get; set; }
        public DateTimeOffset? AccessFrom { get; set; }
        public DateTimeOffset? AccessTo { get; set; }
        public AccessType AccessState { get; set; }
        public string WarningType { get; set; }
        /// <summary>
        /// TicketType and BillingType are absent from CreateDeviceTicketDto, so creation input
        /// cannot set them by name.
        /// </summary>
        public TicketType TicketType { get; set; }
        public TicketBillingType BillingType { get; set; }
        public TicketCategory TicketCategory { get; set; }
        public string UserReferenceMapping { get; set; }
        public string UserDefinedCreatorName { get; set; }
    }

    public class TaskItemDto
    {
        public string AssignedFrom { get; set; }
        public Guid AssignedFromId { get; set; }
        public DateTimeOffset? CloseDate { get; set; }
        public Guid CostCenterId { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public string Creator { get; set; }
        public Guid CreatorId { get; set; }
        public CurrentTaskState CurrentState { get; set; }
        public string Description { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public int EstimatedHours { get; set; }
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public int Impact { get; set; }
        public bool Import { get; set; }
        public bool IsBacklogItem { get; set; }
        public bool IsLocked { get; set; }
        public Guid MileStoneId { get; set; }
        public string Name { get; set; }
        public Guid ParentId { get; set; }
        public DateTimeOffset? PlannedStartDate { get; set; }
        public int Priority { get; set; }
        public int Progress { get; set; }
        public Guid ProjectId { get; set; }
        public int Severity { get; set; }
        /// <summary>
        /// Recursive: each subtask is itself a TaskItemDto and may nest further; the property may
        /// be null when not filled.
        /// </summary>
        public IEnumerable<TaskItemDto> SubTasks { get; set; }
        public Guid TaskCategoryId { get; set; }
        public Guid TaskId { get; set; }
        public string TaskNumber { get; set; }
        public TaskType TaskType { get; set; }
        public int Urgency { get; set; }
        public string UserFirstName { get; set; }
        public Guid UserId { get; set; }
        public string UserLastName { get; set; }
        public DateTimeOffset? StartTime { get; set; }
        public DeadlineReminderState DeadlineReminderState { get; set; }
        public bool RepeatReminder { get; set; }
    }
}
