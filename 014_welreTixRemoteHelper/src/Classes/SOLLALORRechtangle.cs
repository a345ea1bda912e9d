
/*
 * Plain mutable rectangle that holds an integer position and size.
 */
namespace welreTix.RemoteHelper.Classes
{
    public class SOLLALORRechtangle
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
