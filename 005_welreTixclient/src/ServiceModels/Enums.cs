namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// The enums of the backend's ticket, event and app data, serialized as numbers.
    /// </summary>
    public enum CurrentTaskState
    {
        New,
        Running,
        Paused,
        Stopped,
        Closed,
        OnHold,
        Blocked,
        Cancelled
    }

    public enum DeviceTicketSort
    {
        Creationdate,
        Name,
        State,
        LastEdit
    }

    public enum TicketCategory
    {
        Miscellaneous,
        Hardware,
        Software,
        Warranty,
        UserDefined
    }

    public enum DeploymentMappingType
    {
        Script, iDSPlayer, Office365, CloudBackup, Other, NotePad, WindowsPatch
    }

    public enum AccessType
    {
        Nothing,
        AccessNow,
        AccessAtSpecialTime,
        WaitForAccess
    }

    public enum TicketType
    {
        Support,
        Commission,
        ReadonlyCommission,
        RelayTicket,
        BugReport,
        Feedback,
        Other
    }

    public enum PrivateTicket
    {
        No,
        Yes
    }

    public enum TaskEventType
    {
        Device
    }

    public enum CustomerThirdpartyAppIconType
    {
    }

    public enum CustomerThirdpartyAppLaunchType
    {
    }

    public enum MaintanceElementEnum
    {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday,
        TemporaryAccess
    }
}
