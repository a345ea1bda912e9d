/*
 * Key and valueType strings, referenced from Heading12's subItemsHeading.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Subitemsheading1
    {
        public string valueType { get; set; }
        public string key { get; set; }
    }
}
