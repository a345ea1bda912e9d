using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// New state of a ticket: Id is the state entry (TicketStatusCodes), TaskState its kind.
    /// </summary>
    public class TicketStateData
    {
        public Guid Id { get; set; }
        public Guid TaskId { get; set; }
        public Guid UserUpdate { get; set; }
        public int TaskState { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Kind of a ticket state.
    /// </summary>
    public enum TaskState
    {
        Open,
        Running,
        Finished,
        Error
    }

    /// <summary>
    /// State entries a device sets on its tickets (the ids DeployAsync uses for Finished and Error).
    /// </summary>
    public static class TicketStatusCodes
    {
        public const string Completed = "26E042E2-E8E2-44C7-B7A2-191B08BC2E59";
        public const string OnError = "CF8BACF4-F332-416C-84FA-75E6D04A4043";
    }

    /// <summary>
    /// Names of the agent tasks a package process result reports.
    /// </summary>
    public static class KnownTaskNames
    {
        public const string CreateDeviceTicket = "CreateDeviceTicket";
    }
}
