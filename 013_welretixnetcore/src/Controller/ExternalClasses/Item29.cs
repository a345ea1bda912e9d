/*
 * Same fields as Item17 in another order: a url, a float wastedPercent, and int byte counts.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item29
    {
        public int totalBytes { get; set; }
        public int wastedBytes { get; set; }
        public float wastedPercent { get; set; }
        public string url { get; set; }
    }
}
