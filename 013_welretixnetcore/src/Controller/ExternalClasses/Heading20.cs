/*
 * Column descriptor of three strings, text, itemType and key, with no granularity.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading20
    {
        public string text { get; set; }
        public string itemType { get; set; }
        public string key { get; set; }
    }
}
