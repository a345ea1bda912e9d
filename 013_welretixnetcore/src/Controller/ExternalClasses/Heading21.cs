/*
 * Same fields as Heading13: three strings plus an int granularity that defaults to 0.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading21
    {
        public string itemType { get; set; }
        public string key { get; set; }
        public string text { get; set; }
        public int granularity { get; set; }
    }
}
