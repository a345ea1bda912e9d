/*
 * Describes one screen by id and bounds, with frame, selection and availability state. Scale and
 * size are private and reached only through the four accessor methods.
 */
using System.Drawing;

namespace welreTix.netcore.Data;

public class ScreenData
{
    public int Id { get; set; }
    public Rectangle Rectangle { get; set; }
    public bool IsFramed { get; set; }
    public bool IsSelected { get; set; }
    public string Availability { get; set; }
    /// <summary>
    /// Private auto-properties, so the scale stays 0 until AddScale runs and the size stays 0 until
    /// SetSize runs.
    /// </summary>
    private double Scalling { get; set; }
    private double CurrentSize { get; set; }

    public void AddScale(double dnp)
    {
        Scalling = dnp;
    }

    public double GetScale()
    {
        return Scalling;
    }

    public double GetSize()
    {
        return CurrentSize;
    }

    public void SetSize(double size)
    {
        CurrentSize = size;
    }
}
