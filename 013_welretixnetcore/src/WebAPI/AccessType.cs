namespace welreTix.netcore.WebAPI
{
    /// <summary>
    /// Why a ticket access was refused.
    /// </summary>
    public enum AccessType
    {
        Nothing,
        OutOfScheduleTime
    }
}
