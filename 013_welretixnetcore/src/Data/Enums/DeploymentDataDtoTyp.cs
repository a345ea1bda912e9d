namespace welreTix.netcore.Data.Enums
{
    /// <summary>
    /// Kind of job a deployment data entry carries (Windows updates, Chocolatey, services,
    /// printers, security scans, licence, backup, OCR).
    /// </summary>
    public enum DeploymentDataDtoTyp
    {
        WindowsUpdateCheck,
        WindowsUpdateInstall,
        WindowsUpdateDelay,
        WindowsUpdateIgnore,
        WindowsUpdateRestart,
        WindowsFeatureUpdate,
        WindowsSecurityUpdate,
        WindowsSecurityFastScan,
        WindowsSecurityFullScan,
        SecurityScan,
        ChocoInstall,
        ChocoUninstall,
        StartServices,
        StopServices,
        ProcessStop,
        InstallPrinter,
        RemovePrinter,
        ApplyLicense,
        SystemBackup,
        UpdateOCR
    }
}
