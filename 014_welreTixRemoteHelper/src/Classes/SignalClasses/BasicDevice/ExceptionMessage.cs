/*
 * Holds an error code together with its message text.
 */
namespace welreTix.RemoteHelper.Classes.SignalClasses.BasicDevice
{
    public class ExceptionMessage
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
