namespace welreTix.netcore.Controller.UPNP.Base
{
    /// <summary>
    /// Used to indicate whether or not to enable various "relaxed" parsing settings, which should be useful in situations
    /// where dealing with charming but non-compliant implementations in consumer devices. Previously, we needed
    /// to implement a collection of flags and deal with them wherever relevant, but now we can simply check if
    /// the mode is "Relaxed" and use that to look up the rest. If we need to suppor more non-standard behaviour
    /// here, we can just add a new option without cluttering the code (assuming it's generic behaviour).
    /// </summary>
    public enum SsdpStandardsMode
    {
        /// <summary>
        /// The default mode which adheres to the official UPnP standards.
        /// </summary>
        Default,

        /// <summary>
        /// A more relaxed mode which should result in supporting certain non-compliant consumer devices, campatible with XINE:
        /// http://xinehq.de/index.php/tricks#detectxinedlna
        /// 
        /// It is not guaranteed that this mode will work with all Xine-compliant devices, however.
        /// </summary>
        Relaxed,

        /// <summary>
        /// Experimental strict mode, introduced in response to very low concern for the published standards.
        /// It is not guaranteed that this mode will work with any device at all.
        /// </summary>
        Strict
    }
}
