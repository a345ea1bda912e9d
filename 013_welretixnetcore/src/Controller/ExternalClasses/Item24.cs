/*
 * Row holding only a Node7, which stays null until assigned.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item24
    {
        public Node7 node { get; set; }
    }
}
