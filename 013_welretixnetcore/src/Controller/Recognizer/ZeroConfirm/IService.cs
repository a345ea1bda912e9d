using System.Collections.Generic;

namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm
{
    /// <summary>
    /// A service.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// The service name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The port number the service is running on.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Time in seconds the service details will remain valid.
        /// </summary>
        int Ttl { get; }

        /// <summary>
        /// The properties associated with the service.
        /// </summary>
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }
}
