namespace welreTix.netcore.Controller
{
    /// <summary>
    /// State of a KVM session that AMTDeployment reports through NewKVMState.
    /// </summary>
    public enum KvmState
    {
        BootMenu
    }
}
