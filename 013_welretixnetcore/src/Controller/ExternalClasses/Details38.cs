/*
 * Item24 rows, each wrapping one node, under Heading20 columns.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details38
    {
        public string type { get; set; }
        public Heading20[] headings { get; set; }
        public Item24[] items { get; set; }
    }
}
