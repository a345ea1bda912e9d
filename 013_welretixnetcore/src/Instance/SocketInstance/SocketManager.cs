/*
 * Keeps a list of ClientData entries, five EventHandler events and two nullable flags, with the
 * list created empty at construction.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Data.RemoteObjects;

namespace welreTix.netcore.Instance.SocketInstance;

public class SocketManager
{
    private List<ClientData> _users;
    public event EventHandler DeviceDisconnected;
    public event EventHandler ConnectionError;
    public event EventHandler SocketError;
    public event EventHandler SendSpd;
    public event EventHandler SendIce;

    public SocketManager()
    {
        // The list starts empty rather than null, so it can be read or added to straight after
        // construction.
        _users = new List<ClientData>();
    }

    /// <summary>
    /// Nullable, so each flag can hold null as a third value besides true and false.
    /// </summary>
    private bool? _connected;
    private bool? _disconnected;
}
