/*
 * Holds integer upload and download speeds for a stream.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class StreamSpeed
    {
        public int UploadSpeed { get; set; }

        public int DownloadSpeed { get; set; }
    }
}
