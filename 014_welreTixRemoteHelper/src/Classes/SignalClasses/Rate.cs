/*
 * Holds upload and download rates, settable only inside this assembly.
 */
namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class Rate
    {
        public double UploadRate { get; internal set; }
        public double DownloadRate { get; internal set; }
    }
}
