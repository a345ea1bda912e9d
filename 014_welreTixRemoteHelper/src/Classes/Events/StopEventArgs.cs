using System;

namespace welreTix.RemoteHelper.Classes.Events;

/// <summary>
/// Side is true when the other end closed the channel; Error holds the reason.
/// </summary>
public class StopEventArgs : EventArgs
{
    public bool Side { get; set; }
    public string Error { get; set; }
}

public class DataFrameEventArgs : EventArgs
{
    public byte[] Data { get; set; }
}

public class NewQualityEventArgs : EventArgs
{
    public bool AutoQuality { get; set; }
    public int CurrentQuality { get; set; }
}
