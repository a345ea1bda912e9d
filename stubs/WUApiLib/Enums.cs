// Stand-in for the Windows Update Agent COM API (WUApiLib interop): the enums its interfaces use,
// with the values of the Windows Update Agent.
namespace WUApiLib
{
    public enum OperationResultCode
    {
        orcNotStarted = 0,
        orcInProgress = 1,
        orcSucceeded = 2,
        orcSucceededWithErrors = 3,
        orcFailed = 4,
        orcAborted = 5
    }

    public enum tagUpdateOperation
    {
        uoInstallation = 1,
        uoUninstallation = 2
    }

    public enum DeploymentAction
    {
        daNone = 0,
        daInstallation = 1,
        daUninstallation = 2,
        daDetection = 3,
        daOptionalInstallation = 4
    }

    public enum UpdateType
    {
        utSoftware = 1,
        utDriver = 2
    }

    public enum ServerSelection
    {
        ssDefault = 0,
        ssManagedServer = 1,
        ssWindowsUpdate = 2,
        ssOthers = 3
    }

    public enum InstallationImpact
    {
        iiNormal = 0,
        iiMinor = 1,
        iiRequiresExclusiveHandling = 2
    }

    public enum InstallationRebootBehavior
    {
        irbNeverReboots = 0,
        irbAlwaysRequiresReboot = 1,
        irbCanRequestReboot = 2
    }
}
