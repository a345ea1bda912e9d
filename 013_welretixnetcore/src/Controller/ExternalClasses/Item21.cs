using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    /// <summary>
    /// Cache row; cacheHitProbability is a float, so a fractional value in the reply fits.
    /// </summary>
    public class Item21
    {
        public int cacheLifetimeMs { get; set; }
        public int totalBytes { get; set; }
        public int wastedBytes { get; set; }
        public float cacheHitProbability { get; set; }
        public string url { get; set; }
    }
}
