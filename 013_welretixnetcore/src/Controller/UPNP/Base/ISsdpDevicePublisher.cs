namespace welreTix.netcore.Controller.UPNP.Base
{
    /// <summary>
    /// Publishes root devices on the network.
    /// </summary>
    public interface ISsdpDevicePublisher
    {
        /// <summary>
        /// Adds a root device to the set that is announced.
        /// </summary>
        void AddDevice(SsdpRootDevice device);

        /// <summary>
        /// Takes a root device out of the set that is announced.
        /// </summary>
        void RemoveDevice(SsdpRootDevice device);

        IEnumerable<SsdpRootDevice> Devices { get; }
    }
}
