/*
 * Declares an empty internal class that has no members.
 */
namespace welreTix.amt
{
    internal class RRTest
    {
    }
}
