/*
 * Item26 rows, each a node plus a url, under Heading22 columns.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details41
    {
        public Item26[] items { get; set; }
        public Heading22[] headings { get; set; }
        public string type { get; set; }
    }
}
