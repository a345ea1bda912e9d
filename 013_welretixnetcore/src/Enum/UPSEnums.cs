/*
 * Holds only UPSEnums, an internal class with no members.
 */
using System;

namespace welreTix.netcore.Enum
{
    class UPSEnums
    {
    }
}
