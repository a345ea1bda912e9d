/*
 * Element record of the strings snippet, nodeLabel, path, selector, lhId and type, plus a
 * Boundingrect5 box; the strings stay null when unset.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Node6
    {
        public string snippet { get; set; }
        public string nodeLabel { get; set; }
        public Boundingrect5 boundingRect { get; set; }
        public string path { get; set; }
        public string selector { get; set; }
        public string lhId { get; set; }
        public string type { get; set; }
    }
}
