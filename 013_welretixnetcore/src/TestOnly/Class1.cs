/*
 * Declares an empty internal class with no members in TestOnly.
 */
namespace welreTix.netcore.TestOnly
{
    class Class1
    {
    }
}
