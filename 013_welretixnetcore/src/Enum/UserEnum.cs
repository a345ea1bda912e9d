namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Logon state of a user.
    /// </summary>
    public enum UserEnum
    {
        Login,
        Logout,
        NotExists
    }
}
