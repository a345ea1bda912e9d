/*
 * Data-only box of six integer fields; width and height are stored, not computed from the edges.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class _666SCRIPT
    {
        public int left { get; set; }
        public int width { get; set; }
        public int bottom { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int height { get; set; }
    }
}
