/*
 * Lists connection types: terminal, X11 variants and Wayland.
 */
namespace welreTix.netcore.Enum;

public enum ConnectionType
{
    Terminal,
    X11,
    X11WithoutUset,
    Wayland
}
