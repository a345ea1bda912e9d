/*
 * Element record with nodeLabel, path, snippet, selector, lhId and type strings and a
 * Boundingrect8 box, all null until assigned.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Node9
    {
        public string nodeLabel { get; set; }
        public string path { get; set; }
        public string snippet { get; set; }
        public Boundingrect8 boundingRect { get; set; }
        public string selector { get; set; }
        public string lhId { get; set; }
        public string type { get; set; }
    }
}
