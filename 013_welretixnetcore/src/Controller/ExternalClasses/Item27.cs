/*
 * Row with a statistic name, an int value and a Node9.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item27
    {
        public string statistic { get; set; }
        public int value { get; set; }
        public Node9 node { get; set; }
    }
}
