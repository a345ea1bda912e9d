/*
 * Item20 rows plus a type string; items stays null until assigned.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Subitems1
    {
        public Item20[] items { get; set; }
        public string type { get; set; }
    }
}
