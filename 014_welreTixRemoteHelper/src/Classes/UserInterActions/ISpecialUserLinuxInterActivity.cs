using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Interfasces;
using welreTix.RemoteHelper.Classes;
using welreTix.RemoteHelper.Marshalled.LinuxMarshalled;

namespace welreTix.RemoteHelper.Classes.UserInterActions;

//Main interface that marshals all the functions 
public interface ISpecialUserLinuxInterActivity
{
    /// <summary>
    /// Command is settable, so implementations must accept a replacement after construction.
    /// </summary>
    ISendKeyCommand Command { get; set; }
    /// <summary>
    /// The explicit public modifiers change nothing, since interface members are public by default.
    /// </summary>
    public event EventHandler Disconnected;
    /// <summary>
    /// This plain EventHandler carries no image bytes, unlike the SendImages event of
    /// IUserInteractivity.
    /// </summary>
    public event EventHandler SendImages;
    public event EventHandler UpdateRecht;

    public bool ChageUser(bool side);

    public bool Close();
    // Creates a connection to the secret room on the server
    public Task<bool> Connect();

    // Marshalled type for getting the clip boards
    public byte[] GetClipBoardData(uint code);

    // Gets the list of connected monitors on the device
    public List<Screen> GetScreens();

    /// <summary>
    /// The result is nullable, so callers must handle null.
    /// </summary>
    public ClipBoardEnum? IsClipBoardsAvaliable(ClipBoardEnum[] classes);

    // Marshalled type for scrolling on the screen
    public void MouseScroll(int value, bool isVertical);

    // Attempts to reconnect to the secret room on the server
    public Task<bool> Recconnect();

    // marshalled type for sending a key on the keyboard  
    void SendKeyboardEvent(byte code, bool isOn);
    /// <summary>
    /// Batch counterpart of SendKeyboardEvent, taking a list of KeyEvent values.
    /// </summary>
    void SendKeyboardsEvent(List<KeyEvent> keys);

    // Marshalled type for simulating mouse movement on left click
    public void SendMouseEventLeft(double positionX, double positionY, bool? mouseUp);

    // Marshalled type for simulating mouse movement on right click
    public void SendMouseEventRight(int positionX, int positionY, bool? mouseUp);

    // Marshalled type for simulating moving the mouse with the keyboard
    public void SendTappedMove(double x, double y);

    // Get the active screen the user is currently using on a system
    public Image SetCurrectDesktop(bool isWindow, Marshalled.Rect monitorInfo, long currentQuality, double currentSize);

    // Marshalled type for setting the text into the clipboard
    public bool SetTextToClipboard(byte[] text, IntPtr ptr);

    // Marshalled type for using the mouse on mobile devices
    public void Tapped(double x, double y, bool start);
}
