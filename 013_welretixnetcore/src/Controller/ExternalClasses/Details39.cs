/*
 * Item25 rows with Heading21 columns and a type string.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details39
    {
        public string type { get; set; }
        public Item25[] items { get; set; }
        public Heading21[] headings { get; set; }
    }
}
