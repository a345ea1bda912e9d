/*
 * Row with a url, a float wastedPercent, and int byte counts capped at 2,147,483,647.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item17
    {
        public string url { get; set; }
        public float wastedPercent { get; set; }
        public int totalBytes { get; set; }
        public int wastedBytes { get; set; }
    }
}
