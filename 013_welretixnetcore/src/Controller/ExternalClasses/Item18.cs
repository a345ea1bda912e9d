/*
 * Row with int byte counts, a url, two flags defaulting to false, and a Node6 carrying selector,
 * path and snippet strings.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item18
    {
        public int totalBytes { get; set; }
        public int wastedBytes { get; set; }
        public bool fromProtocol { get; set; }
        public Node6 node { get; set; }
        public bool isCrossOrigin { get; set; }
        public string url { get; set; }
    }
}
