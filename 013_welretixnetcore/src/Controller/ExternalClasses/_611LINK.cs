/*
 * Data-only box of integer edges and size; nothing ties width or height to the edges.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class _611LINK
    {
        public int width { get; set; }
        public int bottom { get; set; }
        public int height { get; set; }
        public int right { get; set; }
        public int left { get; set; }
        public int top { get; set; }
    }
}
