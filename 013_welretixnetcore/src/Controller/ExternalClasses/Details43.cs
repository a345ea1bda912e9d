/*
 * Item28 rows with a type string and no headings array.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details43
    {
        public Item28[] items { get; set; }
        public string type { get; set; }
    }
}
