namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Outcome of a message sent over the local TCP channel (same order as the remote helper).
    /// Ok is 0, so a default value reads as success.
    /// </summary>
    public enum TcpEnum
    {
        Ok,
        NotReceived,
        NotExist,
        Error,
    }
}
