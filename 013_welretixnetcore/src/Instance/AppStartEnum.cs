namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Whether an app instance runs in a user session (AppInstance.IsExist).
    /// </summary>
    public enum AppStartEnum
    {
        Found,
        NotFound,
        NotExist,
        SessionNotExist,
        UserInUse,
        CreateSession
    }
}
