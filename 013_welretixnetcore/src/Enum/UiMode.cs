/*
 * Lists UI modes: user Xorg session, headless and greeter Xorg.
 */
namespace welreTix.netcore.Enum;

public enum UiMode
{
    UserXorg,
    Headless,
    GreeterXorg
}
