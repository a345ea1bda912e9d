// Stand-in for System.Device.Location.GeoCoordinate of the Windows location sensor API (not served
// for .NET Core): a latitude/longitude pair, or Unknown.
using System.Globalization;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate()
        {
            Latitude = double.NaN;
            Longitude = double.NaN;
        }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool IsUnknown => double.IsNaN(Latitude) || double.IsNaN(Longitude);

        // As the Windows API writes it: "Unknown", or "latitude, longitude" in invariant culture.
        public override string ToString()
        {
            if (IsUnknown)
            {
                return "Unknown";
            }
            return Latitude.ToString("G", CultureInfo.InvariantCulture) + ", " + Longitude.ToString("G", CultureInfo.InvariantCulture);
        }
    }
}
