/*
 * Three values numbered 0 to 2: IsFramed, IsLocked and IsSelected.
 */
namespace welreTix.netcore.Enum;

public enum LockScreenTypes
{
    IsFramed,

    IsLocked,

    IsSelected
}
