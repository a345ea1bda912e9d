namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Session power states sent with a user's logon and logoff (the values the Windows agent sends for them).
    /// </summary>
    public enum DeviceSessionState
    {
        Logged = 5,
        Inactiv = 6
    }
}
