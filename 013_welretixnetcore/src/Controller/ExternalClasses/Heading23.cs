/*
 * Same three strings as Heading20 and Heading22: text, itemType and key.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading23
    {
        public string text { get; set; }
        public string itemType { get; set; }
        public string key { get; set; }
    }
}
