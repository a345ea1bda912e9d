/*
 * Remote desktop action kinds: Mouse 0, Keyboard 1 and ChangeSession 2.
 */
namespace welreTix.netcore.Enum;

public enum RemoteDesktopActionType
{
    Mouse,

    Keyboard,

    ChangeSession
}
