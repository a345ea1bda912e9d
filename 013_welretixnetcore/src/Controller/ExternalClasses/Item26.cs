/*
 * Row pairing a Node8 with a url string.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item26
    {
        public Node8 node { get; set; }
        public string url { get; set; }
    }
}
