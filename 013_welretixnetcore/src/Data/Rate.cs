/*
 * Holds upload, download and usage rates and a bandwidth figure, each as a double.
 */
namespace welreTix.netcore.Data
{
    public class Rate
    {
        public double UploadRate { get; set; }
        public double DownloadRate { get; set; }
        public double UsageRate { get; set; }
        public double UsageUpRate { get; set; }
        public double Bandwidth { get; set; }
    }
}
