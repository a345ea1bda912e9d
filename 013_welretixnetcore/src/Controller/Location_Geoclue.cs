/*
 * Plain data holders for a location reading: longitude, latitude and an accuracy value.
 */
namespace welreTix.netcore.Controller
{
    public class Location
    {
        public double lng { get; set; }
        public double lat { get; set; }
    }

    public class Geoclue
    {
        public Location location { get; set; }
        public double accuracy { get; set; }
    }
}
