/*
 * Takes a single position reading from the platform location service by starting a watcher,
 * waiting two seconds, then reading its latest position. Exceptions are swallowed, so callers see
 * only a coordinate or null.
 */
using System;
using System.Device.Location;
using System.Threading;

namespace welreTix.geolocation
{
    public static class GeoLocationController
    {
        public static GeoCoordinate GetGeoLocation()
        {
            try
            {
                // Init Geo Coordinates Service
                GeoCoordinateWatcher geoCoordinateWatcher = new GeoCoordinateWatcher();

                // Start Service
                bool started = geoCoordinateWatcher.TryStart(false, TimeSpan.FromMilliseconds(1000));

                // Wait for update
                Thread.Sleep(2000);

                // The two-second sleep runs even when the start failed, so every call takes at
                // least that long.
                if (started)
                {
                    // Bestimmt die Position
                    GeoCoordinate geoCoordinate = geoCoordinateWatcher.Position.Location;

                    // "Determines whether the location is not available"
                    // https://docs.microsoft.com/de-de/dotnet/api/system.device.location.geocoordinate.isunknown?view=netframework-4.6.2
                    if (!geoCoordinate.IsUnknown)
                    {
                        return geoCoordinate;
                    }
                }
            }
            catch (Exception) { }
            // Reached after an exception, a failed start or an unknown location.
            return null;
        }
    }
}
