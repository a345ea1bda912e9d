namespace welreTix.netcore.Enum
{
    /// <summary>
    /// The ids of the device that are kept in the agent's registry key.
    /// </summary>
    public enum DeviceResellerBackupEnum
    {
        DeviceId,
        ResellerId,
        MandantId,
        CustomerId,
        CustomerGroupId,
        LicenseId
    }
}
