/*
 * Item22 rows under Heading18 columns plus a type string; no totals.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details36
    {
        public Heading18[] headings { get; set; }
        public Item22[] items { get; set; }
        public string type { get; set; }
    }
}
