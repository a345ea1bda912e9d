namespace welreTix.amt
{
    /// <summary>
    /// Powerstate enum in line with AMT
    /// </summary>
    public enum PowerState
    {
        /// <summary>
        /// The other
        /// </summary>
        Other = 1,

        /// <summary>
        /// The on
        /// </summary>
        On = 2,

        /// <summary>
        /// The light sleep
        /// </summary>
        LightSleep = 3,

        /// <summary>
        /// The deep sleep
        /// </summary>
        DeepSleep = 4,

        /// <summary>
        /// The soft power cycle
        /// </summary>
        SoftPowerCycle = 5,

        /// <summary>
        /// The hard off
        /// </summary>
        HardOff = 6,

        /// <summary>
        /// The hibernate
        /// </summary>
        Hibernate = 7,

        /// <summary>
        /// The soft off
        /// </summary>
        SoftOff = 8,

        /// <summary>
        /// The hard power cycle
        /// </summary>
        HardPowerCycle = 9,

        /// <summary>
        /// The master bus reset
        /// </summary>
        MasterBusReset = 10,

        /// <summary>
        /// The diagnostic interrupt
        /// </summary>
        DiagnosticInterrupt = 11,

        /// <summary>
        /// The graceful off
        /// </summary>
        GracefulOff = 12,

        /// <summary>
        /// The graceful reset
        /// </summary>
        GracefulReset = 14
    }
}
