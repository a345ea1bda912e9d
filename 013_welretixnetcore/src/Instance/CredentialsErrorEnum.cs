namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Why credentials for a session or a device were refused (sent to the hub with SessionRejected / ChekedIpRejected).
    /// </summary>
    public enum CredentialsErrorEnum
    {
        UserNotFound,
        UserRejection,
        NotAlloud,
        DomainNotFound
    }
}
