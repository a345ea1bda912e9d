using welreTix.netcore.Data;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Reads the current traffic of a network adapter.
    /// </summary>
    public interface INetWorkInformation
    {
        /// <summary>
        /// Rates of the adapter with the given description; null when it cannot be read.
        /// </summary>
        Rate GetNetworkRateValue(string adapterDescription);
    }
}
