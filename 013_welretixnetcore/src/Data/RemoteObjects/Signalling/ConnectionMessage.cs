/*
 * Carries a signalling message text and whether it is an offer.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class ConnectionMessage
    {
        public bool IsOffer { get; set; }

        public string Message { get; set; }
    }
}
