namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Orientation of a display (same order as the session helper).
    /// </summary>
    public enum DisplayOrientation
    {
        Horizontal,
        Vertical,
        MirrorImageSymetricalHorizontal,
        MirrorImageSymetricalVertical
    }
}
