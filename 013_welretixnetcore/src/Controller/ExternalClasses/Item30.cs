/*
 * Row with a url, a Node10 and two flags; wastedBytes is float while totalBytes and
 * wastedWebpBytes are int, so only wastedBytes keeps fractions.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item30
    {
        public string url { get; set; }
        public bool fromProtocol { get; set; }
        public float wastedBytes { get; set; }
        public bool isCrossOrigin { get; set; }
        public Node10 node { get; set; }
        public int totalBytes { get; set; }
        public int wastedWebpBytes { get; set; }
    }
}
