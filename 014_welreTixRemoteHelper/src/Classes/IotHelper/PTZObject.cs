namespace welreTix.RemoteHelper.Classes.IotHelper;

/// <summary>
/// One set of camera values (limits, current or remembered).
/// </summary>
internal class PTZObject
{
    internal int Pan { get; set; }
    internal int Tilt { get; set; }
    internal int Zoom { get; set; }
    internal int FieldAngle { get; set; }
    internal int? Focus { get; set; }
    internal int? Brightness { get; set; }
}
