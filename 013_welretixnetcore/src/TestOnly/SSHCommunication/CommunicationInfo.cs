namespace welreTix.netcore.TestOnly.SSHCommunication
{
    /// <summary>
    /// Outcome of opening an SSH session to a basic device (Comunicator.Start).
    /// </summary>
    public enum CommunicationInfo
    {
        Ok,
        PasswordEx,
        UserConnectedEx,
        SSHError,
        Bug
    }
}
