/*
 * Device event codes for OCR boot, recovery, IDER and KVM sessions, and normal or menu boot;
 * values run 0 to 16 in declaration order.
 */
namespace welreTix.netcore.Data.ClientDto
{
    public enum EventClass
    {
        OCRBootStarted,
        OCRBootSuccess,
        OCRBootFailed,
        RecoveryCompleted,
        IderStarted,
        IderStoped,
        IderFailed,
        IderDisconnected,
        KVMStarted,
        KVMStoped,
        KVMError,
        KVMDisconnected,
        NormalBootStarted,
        NormalBootFailed,
        PostRecoveryCompled,
        NormalBootCompleted,
        BootMenuStarted
    }
}
