// Stand-in for System.Device.Location.GeoPosition<T> of the Windows location sensor API: the
// location a watcher last reported.
namespace System.Device.Location
{
    public class GeoPosition<T>
    {
        public GeoPosition(T location)
        {
            Location = location;
        }

        public T Location { get; }
    }
}
