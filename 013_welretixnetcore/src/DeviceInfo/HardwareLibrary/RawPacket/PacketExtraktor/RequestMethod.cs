namespace welreTix.netcore.DeviceInfo.HardwareLibrary.RawPacket.PacketExtraktor
{
    /// <summary>
    /// HTTP and WebDAV request methods; none means the method was not recognized.
    /// </summary>
    public enum RequestMethod
    {
        /// <summary>
        /// read data
        /// </summary>
        GET,

        /// <summary>
        /// read data with responsheaders ommitted
        /// </summary>
        HEAD,

        /// <summary>
        /// write data
        /// </summary>
        POST,

        /// <summary>
        /// replace data
        /// </summary>
        PUT,

        /// <summary>
        /// delete data
        /// </summary>
        DELETE,

        /// <summary>
        /// use for maintenance loop-back luets
        /// </summary>
        TRACE,

        /// <summary>
        /// Asks which methods a resource supports.
        /// </summary>
        OPTIONS,

        /// <summary>
        /// convert connection into proxy
        /// </summary>
        CONNECT,

        /// <summary>
        /// copy data from one url to another
        /// </summary>
        COPY,

        /// <summary>
        /// set locks
        /// </summary>
        LOCK,

        /// <summary>
        /// create data ressourc
        /// </summary>
        MKCOL,

        /// <summary>
        /// copy and deleting data from one uri to another
        /// </summary>
        MOVE,

        /// <summary>
        /// retrieve metadata about html ressources (here: directorys)
        /// </summary>
        PROPFIND,

        /// <summary>
        /// change metadata on httprequests (her: resources)
        /// </summary>
        PROPPATCH,

        /// <summary>
        /// Removes a lock that was set with LOCK.
        /// </summary>
        UNLOCK,

        none
    }
}
