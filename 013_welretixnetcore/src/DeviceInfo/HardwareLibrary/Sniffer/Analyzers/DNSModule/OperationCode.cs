namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule
{
    // These are in use as of 2016-01-25,
    // but more can be found in the references below
    // if more is needed for your code: http://www.ietf.org/assignments/dns-parameters/dns-parameters.xhtml#dns-parameters-6

    /* OPCODE values 
    0 - 15 A four bit field that specifies kind of query in this
    message.  This value is set by the originator of a query
    and copied into the response.  The values are:
    0               a standard query (QUERY)
    1               an inverse query (IQUERY)
    2               a server status request (STATUS)
    3-15            reserved for future use*/
    public enum OperationCode
    {
        /// <summary>
        /// Query, IQuery and Status take the values 0 to 2. Value 3 is skipped, so Notify is set to
        /// 4 and Update follows as 5.
        /// </summary>
        Query,
        IQuery,
        Status,
        Notify = 4,
        Update
    }
}
