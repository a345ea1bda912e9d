namespace welreTix.RemoteHelper.Enums;

public enum TcpEnum
{
    /// <summary>
    /// Ok is 0, so a default TcpEnum reads as success.
    /// </summary>
    Ok,
    NotReceived,
    NotExist,
    Error,
}
