/*
 * Item31 rows and a type string, without headings or savings totals.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details46
    {
        public Item31[] items { get; set; }
        public string type { get; set; }
    }
}
