namespace welreTix.netcore.Controller.Recognizer.SNMP.Oids
{
    /// <summary>The system group of MIB-II (1.3.6.1.2.1.1), scalar instances.</summary>
    public static class SystemOid
    {
        public const string SysDescription = "1.3.6.1.2.1.1.1.0";
        public const string SysMibLib = "1.3.6.1.2.1.1.2.0";
        public const string SysUpTime = "1.3.6.1.2.1.1.3.0";
        public const string SysContact = "1.3.6.1.2.1.1.4.0";
        public const string SysName = "1.3.6.1.2.1.1.5.0";
        public const string SysLocation = "1.3.6.1.2.1.1.6.0";
    }

    /// <summary>Tables and entries of the Printer MIB (1.3.6.1.2.1.43).</summary>
    public static class PrinterOid
    {
        public const string PrtCovers = "1.3.6.1.2.1.43.6.1";
        public const string PrtCoverEntry = "1.3.6.1.2.1.43.6.1.1";
        public const string PrtInputs = "1.3.6.1.2.1.43.8.2";
        public const string PrtInputEntry = "1.3.6.1.2.1.43.8.2.1";
        public const string PrtOutputs = "1.3.6.1.2.1.43.9.2";
        public const string PrtOutputEntry = "1.3.6.1.2.1.43.9.2.1";
        public const string PrtMarkerSupplies = "1.3.6.1.2.1.43.11.1";
        public const string PrtMarkerSuppliesEntry = "1.3.6.1.2.1.43.11.1.1";
        /// <summary>First line of the first console display buffer (prtConsoleDisplayBufferText.1.1).</summary>
        public const string PrtConsoleDisplayBufferText = "1.3.6.1.2.1.43.16.5.1.2.1.1";
        public const string PrtConsoleLights = "1.3.6.1.2.1.43.17.6";
        public const string PrtConsoleLightEntry = "1.3.6.1.2.1.43.17.6.1";
        public const string PrtAlerts = "1.3.6.1.2.1.43.18.1";
        public const string PrtAlertEntry = "1.3.6.1.2.1.43.18.1.1";
    }
}
