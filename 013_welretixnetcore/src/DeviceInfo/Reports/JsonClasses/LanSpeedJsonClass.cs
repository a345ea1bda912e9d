/*
 * Pairs upload and download rate summaries, each a UsageElementJson, with a separate quality
 * number for each direction.
 */
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class LanSpeedJsonClass
    {
        public UsageElementJson? UploadRate { get; set; }
        public UsageElementJson? DownloadRate { get; set; }
        public double UploadQuality { get; set; }
        public double DownloadQuality { get; set; }
    }
}
