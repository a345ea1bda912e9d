/*
 * Six integer edges and sizes; nothing ties width to right minus left or height to bottom minus
 * top, since each is set on its own.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Boundingrect6
    {
        public int right { get; set; }
        public int top { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        public int left { get; set; }
        public int bottom { get; set; }
    }
}
