/*
 * Plain data holder for a command, its answer, an optional exit code and an error.
 */
namespace welreTix.netcore.TestOnly
{
    public class SSHReport
    {
        public string Command { get; set; }
        public string Answer { get; set; }
        public int? EndCode { get; set; }
        public string Error { get; set; }
    }
}
