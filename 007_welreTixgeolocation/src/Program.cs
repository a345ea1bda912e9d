/*
 * Prints the current position once to the console, or nothing when none is available.
 */
using System.Device.Location;

namespace welreTix.geolocation
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Empty default keeps the output blank on null.
            string geoLocation = string.Empty;
            GeoCoordinate GeoLocation = GeoLocationController.GetGeoLocation();
            if (GeoLocation != null)
            {
                geoLocation = GeoLocation.ToString();
            }
            System.Console.Write(geoLocation);
        }
    }
}
