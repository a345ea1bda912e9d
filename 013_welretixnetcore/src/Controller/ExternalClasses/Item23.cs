/*
 * Row with a url, an int totalBytes and an int wastedMs.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item23
    {
        public string url { get; set; }
        public int totalBytes { get; set; }
        public int wastedMs { get; set; }
    }
}
