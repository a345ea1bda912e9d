/*
 * Declares the internal UefiIds class, which has no members.
 */
namespace welreTix.netcore.Data.UefiData
{
    internal class UefiIds
    {
    }
}
