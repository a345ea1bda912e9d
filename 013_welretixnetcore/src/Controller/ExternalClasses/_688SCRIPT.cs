/*
 * Data-only box with the same fields as _666SCRIPT in another order, with no logic or validation.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class _688SCRIPT
    {
        public int width { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int left { get; set; }
        public int bottom { get; set; }
        public int height { get; set; }
    }
}
