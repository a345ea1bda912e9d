/*
 * Column descriptor with key, label and valueType, plus a Subitemsheading1 that carries its own
 * key and valueType.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading12
    {
        public Subitemsheading1 subItemsHeading { get; set; }
        public string label { get; set; }
        public string key { get; set; }
        public string valueType { get; set; }
    }
}
