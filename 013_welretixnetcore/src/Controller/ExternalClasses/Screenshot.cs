/*
 * Data-only shape with an integer width and height and a string payload.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Screenshot
    {
        public int width { get; set; }
        public string data { get; set; }
        public int height { get; set; }
    }
}
