/*
 * Base for RFB security handlers: each subclass fixes its security-type byte in its constructor
 * and runs its exchange over the serializer in Authenticate.
 */
namespace welreTix.RemoteHelper.Vnc
{
    /// <summary>
    /// client-side of the authentication phase
    /// </summary>
    public abstract class RfbAuthenticator
    {
        public byte SecurityType { get; private set; }

        protected RfbAuthenticator(byte securityType)
        {
            SecurityType = securityType;
        }

        public abstract void Authenticate(RfbSerializer serializer);
    }
}
