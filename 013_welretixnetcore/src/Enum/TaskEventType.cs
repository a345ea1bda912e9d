namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of task event.
    /// </summary>
    public enum TaskEventType
    {
        Info,
        Warning,
        Error
    }
}
