using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using welreTix.RemoteHelper.Classes;
using welreTix.RemoteHelper.Classes.Events;
using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Enums;

namespace welreTix.RemoteHelper.Interfasces;

/// <summary>
/// Signalling channel of a remote session: LocalSignal (a peer in the local network) or
/// WebSocketSignal.
/// </summary>
public interface ISocket
{
    bool IsOpenned { get; set; }
    bool Started { get; set; }
    bool IsPaused { get; set; }
    bool ScreenToSmall { get; set; }
    DateTime StopedTimer { get; set; }
    double CurrentSize { get; set; }
    int SettedTime { get; set; }
    List<Screen> Screens { get; set; }
    Screen CurrentScreen { get; set; }
    double CurrentMouseSize { get; set; }
    event EventHandler StartedCompleted;
    event EventHandler<StopEventArgs> Stoped;
    event EventHandler<DataFrameEventArgs> Received;
    event EventHandler<DataFrameEventArgs> ReceivedClipboard;
    event EventHandler<NewQualityEventArgs> QualityChanged;
    Task<bool?> Init(string url, Room room, SessionsEnum session);
    Task<bool> Send(byte[] data);
    Task<bool> SendClipBoard(byte[] data);
    Task<bool?> Stop(string message);
}
