namespace welreTix.netcore.Data
{
    /// <summary>
    /// User the interactive installer is started for in the user session; an empty one means the
    /// session's default user.
    /// </summary>
    public class FullUserNameDto
    {
    }
}
