/*
 * Column descriptor like Heading13 with an extra displayUnit string; granularity is int and
 * defaults to 0.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading17
    {
        public string text { get; set; }
        public string itemType { get; set; }
        public string key { get; set; }
        public string displayUnit { get; set; }
        public int granularity { get; set; }
    }
}
