using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    /// <summary>
    /// Cache row; cacheHitProbability is an int, so a fractional value in the reply would not fit.
    /// </summary>
    public class Item21
    {
        public int cacheLifetimeMs { get; set; }
        public int totalBytes { get; set; }
        public int wastedBytes { get; set; }
        public int cacheHitProbability { get; set; }
        public string url { get; set; }
    }
}
