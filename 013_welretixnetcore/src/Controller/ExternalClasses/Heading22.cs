/*
 * Column descriptor with itemType, key and text strings, the same fields as Heading20.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading22
    {
        public string itemType { get; set; }
        public string key { get; set; }
        public string text { get; set; }
    }
}
