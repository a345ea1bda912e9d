/*
 * Holds a string payload and an untyped state, both settable only inside the assembly.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication
{
    public class EventResult
    {
        public string Data { get; internal set; }
        public object State { get; internal set; }
    }

}
