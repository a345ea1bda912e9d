using welreTix.netcore.Data;

namespace welreTix.netcore.TestForGateway
{
    partial class AlternativePingService
    {
        /// <summary>
        /// The new entry for a known device takes the old one's place, so the next pass uses it.
        /// </summary>
        private Task TryToChange(DeviceToPing current, DeviceToPing changed)
        {
            var index = devices.IndexOf(current);
            if (index > -1)
            {
                devices[index] = changed;
            }
            return Task.CompletedTask;
        }
    }
}
