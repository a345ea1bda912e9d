/*
 * Copies the raw bytes of a SocketAddress into a new byte array of equal length.
 */
using System.Net;
namespace welreTix.netcore.Controller.Recognizer
{
    public static class SocketAddressExtensions
    {
        public static byte[] ToByteArray(this SocketAddress sa)
        {
            byte[] result = new byte[sa.Size];
            // The indexer is read for each position below Size, so every byte lands at the same
            // index.
            for (int i = 0; i < sa.Size; i++)
            {
                result[i] = sa[i];
            }
            return result;
        }
    }
}
