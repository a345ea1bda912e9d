
/*
 * Sealed class in the compression helper namespace that declares no members.
 */
namespace welreTix.RemoteHelper.CompressionHelper
{
    public sealed class CoreTransformationRechtangle
    {
    }
}
