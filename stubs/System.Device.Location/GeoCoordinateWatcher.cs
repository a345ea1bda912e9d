// Stand-in for System.Device.Location.GeoCoordinateWatcher of the Windows location sensor API.
// The machine's location sensor is the setting WELRETIX_GEO_POSITION="latitude,longitude"
// (environment variable, invariant culture, e.g. "52.52,13.405"). Without it, or with a value
// that is no valid position, the sensor has no fix: TryStart returns false and the position is
// Unknown.
using System.Globalization;

namespace System.Device.Location
{
    public class GeoCoordinateWatcher
    {
        public const string PositionSetting = "WELRETIX_GEO_POSITION";

        public GeoCoordinateWatcher()
        {
            Position = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);
        }

        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            GeoCoordinate location = ReadSensor();
            Position = new GeoPosition<GeoCoordinate>(location);
            return !location.IsUnknown;
        }

        private static GeoCoordinate ReadSensor()
        {
            string[] parts = (Environment.GetEnvironmentVariable(PositionSetting) ?? string.Empty).Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude)
                && latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180)
            {
                return new GeoCoordinate(latitude, longitude);
            }
            return GeoCoordinate.Unknown;
        }
    }
}
