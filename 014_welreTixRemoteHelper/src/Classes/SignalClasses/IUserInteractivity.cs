using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Interfasces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
namespace welreTix.RemoteHelper.Classes.SignalClasses;

public interface IUserInteractivity
{
    Task<bool> Recconnect();
    event EventHandler Disconnected;
    event EventHandler UpdateRecht;

    /// <summary>
    /// When several handlers subscribe, invoking this event returns only the last handler's task,
    /// so the others are not awaited.
    /// </summary>
    event Func<ReadOnlyMemory<byte>, Task> SendImages;
    ISendKeyCommand Command { get; set; }

    void SendKeyboardEvent(byte code, bool isOn);
    void SendKeyboardsEvent(List<KeyEvent> keys);
    List<Screen> GetScreens();
    Image SetCurrectDesktop(bool isWindow, Marshalled.Rect monitorInfo, long currentQuality, double currentSize);
    Marshalled.LinuxMarshalled.LibX11.XImage? SetCurrentX(bool isWindow, Marshalled.Rect monitorInfo, long currentQuality, double currentSize);
    /// <summary>
    /// Left takes double coordinates while right takes int, so callers convert differently for
    /// each.
    /// </summary>
    void SendMouseEventLeft(double positionX, double positionY, bool? mouseUp);
    void MouseScroll(int value, bool isVertical);
    void SendMouseEventRight(int positionX, int positionY, bool? mouseUp);
    void Tapped(double x, double y, bool start);
    void SendTappedMove(double x, double y);
    ClipBoardEnum? IsClipBoardsAvaliable(ClipBoardEnum[] classes);
    byte[] GetClipBoardData(uint code);
    bool SetTextToClipboard(byte[] text, IntPtr ptr);
    bool Close();
    bool ChageUser(bool side);
    Task<bool> Connect();
    /// <summary>
    /// This overload takes an explicit url, ip and credentials, alongside the parameterless
    /// Connect.
    /// </summary>
    Task<bool> Connect(string url, string ip, string uname, string pwd);
}
