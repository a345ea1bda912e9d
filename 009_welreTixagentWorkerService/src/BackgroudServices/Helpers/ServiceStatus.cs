/*
 * Models a Windows service status record for native interop: ServiceState lists the current-state
 * codes 1 through 7, from stopped to paused. ServiceStatus keeps its fields in declaration order
 * through sequential layout, with dwCurrentState typed as that enum.
 */
using System.Runtime.InteropServices;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    public enum ServiceState
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus
    {
        public long dwServiceType;
        public ServiceState dwCurrentState;
        public long dwControlsAccepted;
        public long dwWin32ExitCode;
        public long dwServiceSpecificExitCode;
        public long dwCheckPoint;
        public long dwWaitHint;
    }
}
