namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Battery status as Win32_Battery.BatteryStatus reports it. WMI hands the value over as a
    /// boxed UInt16, which is cast straight to this enum, so the underlying type is ushort.
    /// </summary>
    public enum BatteryStatusEnum : ushort
    {
        Other = 1,
        Unknown = 2,
        FullyCharged = 3,
        Low = 4,
        Critical = 5,
        Charging = 6,
        Charging_and_High = 7,
        ChargingAndLow = 8,
        ChargingAndCritical = 9,
        Undefined = 10,
        PartiallyCharged = 11
    }
}
