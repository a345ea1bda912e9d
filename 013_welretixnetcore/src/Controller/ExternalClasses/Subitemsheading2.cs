/*
 * Key and itemType strings, referenced from Heading16's subItemsHeading.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Subitemsheading2
    {
        public string key { get; set; }
        public string itemType { get; set; }
    }
}
