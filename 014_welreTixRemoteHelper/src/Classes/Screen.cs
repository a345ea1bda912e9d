using System.Drawing;

namespace welreTix.RemoteHelper.Classes;

/// <summary>
/// One monitor (or camera view) with its place on the virtual desktop.
/// </summary>
public class Screen
{
    public int Id { get; set; }
    public string Availability { get; set; }
    public Rectangle Rectangle { get; set; }
}

public class KeyEvent
{
}
