/*
 * Implements ISocket with fixed results and no network traffic: Init and Stop return null, both
 * send methods return false and SendScreens completes at once. The events are declared but never
 * raised here, and the properties only hold what callers assign.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using welreTix.RemoteHelper.Classes.Events;
using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Interfasces;

namespace welreTix.RemoteHelper.Classes.SignalInterAction;

public class WebSocketSignal:ISocket
{
    public bool IsOpenned { get; set; }
    public bool Started { get; set; }
    public bool IsPaused { get; set; }
    public bool ScreenToSmall { get; set; }
    public DateTime StopedTimer { get; set; }
    public double CurrentSize { get; set; } 
    public int SettedTime { get; set; }
    public List<Screen> Screens { get; set; }
    public Screen CurrentScreen { get; set; }
    public double CurrentMouseSize { get; set; }
    private CancellationTokenSource _tokenSource;
    public event EventHandler StartedCompleted;
    public event EventHandler<StopEventArgs> Stoped;
    public event EventHandler<DataFrameEventArgs> Received;
    public event EventHandler<DataFrameEventArgs> ReceivedClipboard;
    public event EventHandler<NewQualityEventArgs> QualityChanged;
    /// <summary>
    /// Callers get null, not true or false, so code checking this result has to treat null as its
    /// own case.
    /// </summary>
    public Task<bool?> Init(string url, Room room, SessionsEnum session)
    {
        return Task.FromResult<bool?>(null);
    }

    /// <summary>
    /// The bytes are dropped and false is returned.
    /// </summary>
    public Task<bool> Send(byte[] data)
    {
        return Task.FromResult(false);
    }

    public Task<bool> SendClipBoard(byte[] data)
    {
        return Task.FromResult(false);
    }

    public Task<bool?> Stop(string message)
    {
        return Task.FromResult<bool?>(null);
    }

    public Task SendScreens(List<Screen> screens)
    {
        return Task.CompletedTask;
    }
}
