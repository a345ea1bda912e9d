/*
 * Routes the agent's back-end calls over one of two channels. While _isOffline is false, a method
 * first calls one of the REST clients held in GlobalData (hardwareRestClient, welretixRestClient
 * or remoteRestClient). When REST throws, or the mediator is offline, it uses the SocketClients
 * instance _client2, but only if IsInit is true, with a socket call cut off after 70 seconds. A
 * failing socket call either clears IsInit or starts Init in the background. Init reconnects
 * _client2 on _port and sets IsInit. The constructor wires _client2 so that a disconnect
 * reconnects and incoming byte-array tasks collect in _tasks.
 */
using welreTix.netcore.Controller.VirtualMachineController;
using welreTix.netcore.Data;
using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Helper;
using welreTix.netcore.Instance.SocketInstance;
using welreTix.netcore.Instance.SocketInstance.SocketClient;
using welreTix.netcore.WebAPI;
using welreTix.timetracking.Lib;
using welreTix.timetracking.Lib.Data;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.ServiceProcess;
using GlobalData = welreTix.netcore.GlobalData;
using GatewayReport = welreTix.timetracking.Lib.Data.GatewayReport;

namespace welreTix.netcore.SocketInstance;

public partial class ConnectionsMediator
{
    /// <summary>
    /// The token passed to the constructor. The offline branches of InsertAvailableEventlog and
    /// InsertAvailableEventlogs give it to the socket call in place of a timed source.
    /// </summary>
    private CancellationToken _token;
    /// <summary>
    /// The port the socket client connects on. Init, the constructor's disconnect handler,
    /// AddDevice and GetDeviceEvents pass this value, or the constructor parameter it came from, to
    /// _client2.Init.
    /// </summary>
    private int _port;
    /// <summary>
    /// Starts at 900000. Many failure paths below set it to 15000; the same value is used at every
    /// such site.
    /// </summary>
    private int _selfCount = 900000;
    /// <summary>
    /// The socket channel behind every fallback in this class. It is created once in the
    /// constructor and reconnected through its own Init, either by Init below or directly.
    /// </summary>
    SocketClients _client2;
    /// <summary>
    /// Chooses the route. While false, methods try REST first and use the socket only after a REST
    /// failure. While true, they go straight to the socket when IsInit allows it. The constructor
    /// and SetOnline set it to false.
    /// </summary>
    private bool _isOffline = false;
    public void SetOnline()
    {
        // Only the routing flag changes. IsInit and the socket connection are left as they are, so
        // a later REST failure still finds the socket in whatever state it had.
        _isOffline = false;
    }
    /// <summary>
    /// Filled by the GotNewTaskLocal handler set up in the constructor. Only non-null, non-empty
    /// byte arrays are appended, in the order the events arrive.
    /// </summary>
    private List<byte[]> _tasks = new List<byte[]>();
    private int count;
    private readonly ILogger<ConnectionsMediator> _logger;
    public CancellationTokenSource IsOfflineTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Gates every socket call below. Init sets it to true once a connect succeeds. Many failing
    /// socket calls set it to false, so later calls skip the socket until a reconnect succeeds
    /// again.
    /// </summary>
    public bool IsInit { get; set; }
    /// <summary>
    /// Builds the mediator: reads the gateway settings into GlobalData, creates the socket client
    /// and hooks its task and disconnect events. It does not connect; IsInit stays false until Init
    /// or the disconnect handler succeeds.
    /// </summary>
    public ConnectionsMediator(ILogger<ConnectionsMediator> logger, CancellationToken token, int port)
    {
        _logger = logger;
        _isOffline = false;
        // A null gateway model counts as not a gateway, and the alternate-IP list below becomes
        // empty. So GlobalData.IsGateway and GlobalData.AlternativeIps are always set, whatever
        // the settings source returns.
        welreTix.netcore.Data.RemoteObjects.GatewayModel gatewayModel = Utils.GetIPAddress();
        GlobalData.IsGateway = gatewayModel?.IsGateway ?? false;
        _client2 = new SocketClients();
        // The payload is read from the handler's first parameter, the sender position, and not
        // from the event arguments. Anything that is not a byte[] with at least one element is
        // ignored.
        _client2.GotNewTaskLocal += (e, a) =>
        {
            byte[] task = e as byte[];
            if (task != null && task.Length > 0)
            {
                _tasks.Add(task);
            }
        };
        // A null AlternateIPList becomes an empty list, so code that reads
        // GlobalData.AlternativeIps can enumerate it without a null check.
        if (gatewayModel?.AlternateIPList != null)
        {
            GlobalData.AlternativeIps = gatewayModel.AlternateIPList;
        }
        else
        {
            GlobalData.AlternativeIps = [];
        }
        // On every disconnect the handler reconnects with the constructor's port parameter and
        // stores the outcome in IsInit. Because the lambda is async, the log line is written only
        // after the reconnect attempt returns. The line names the disconnected side and the error
        // text, or NULL when the text is empty.
        _client2.Disconnected += async (e, a) =>
        {
            IsInit = await _client2.Init(port, "");
            _logger.LogError("socket disconnected from" + a.Side.ToString() + " error " + (!string.IsNullOrEmpty(a.Error) ? a.Error : " NULL"));
        };
        // IsInit starts false, so every socket fallback is skipped until Init or the disconnect
        // handler reports a successful connect.
        _isOffline = false;
        IsInit = false;
        _token = token;
        _port = port;
    }

    /// <summary>
    /// Registers this device with the back end. Online, the REST result is returned as received,
    /// and a non-empty DeviceId is also pushed to the gateway over the socket. Offline with a ready
    /// socket, the socket registers the device. Offline without one, Init starts in the background
    /// and null comes back at once.
    /// </summary>
    public async Task<DeviceDto> AddDevice(NewDeviceDto newDevice)
    {

        if (!_isOffline)
        {
            DeviceDto deviceDto = null;
            try
            {
                // Exceptions are swallowed, so a throwing call and a null reply both reach the
                // final null return, and neither touches the socket.
                deviceDto = await GlobalData.hardwareRestClient.AddDevice(newDevice);
            }
            catch
            {
            }
            if (deviceDto != null)
            {
                // A device that came back with Guid.Empty is still returned to the caller but is
                // not announced to the gateway. Errors from the gateway announcement are ignored,
                // so they never change the returned result.
                if (deviceDto.DeviceId != Guid.Empty)
                {
                    try
                    {
                        await _client2.SendDeviceIdToGateway(deviceDto.DeviceId);
                    }
                    catch
                    {
                    }
                }

                return deviceDto;
            }
            return null;
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            // TimeSpan(0, 1, 10) is 0 hours, 1 minute and 10 seconds, so the socket request is
            // cancelled after 70 seconds. The same span is used by most fallbacks below.
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.AddDevice(newDevice, cTokenSource.Token);
            }
            catch
            {
                // Unlike most fallbacks, this reconnect is awaited, so the caller waits for
                // _client2.Init to finish before receiving null. The new connection state is
                // stored in IsInit.
                bool res = await _client2.Init(_port);
                IsInit = res;
                return default;
            }
        }
        else
        {
            // Task.Factory.StartNew with an async lambda completes its outer task at the lambda's
            // first await, and the task is discarded. Init therefore runs in the background, and
            // its outcome is visible only through IsInit.
            _ = Task.Factory.StartNew(async () =>
              {
                  await Init();
              });
            return default;
        }
    }
    /// <summary>
    /// Creates one incident per ticket over REST and returns true once the loop ends, even when
    /// some calls returned null. Only non-null replies are logged. When a call throws, the whole
    /// list goes to the socket's SendTikets if IsInit is true, including tickets sent before the
    /// throw.
    /// </summary>
    internal async Task<bool> SendDeviceIncidents(List<TicketDto> ticketDtos)
    {
        if (!_isOffline)
        {
            try
            {
                foreach (TicketDto ticketitem in ticketDtos)
                {
                    // The empty fourth argument is the notification-type addition. Each ticket
                    // supplies its own notification type, warning type, priority and impact.
                    if (await GlobalData.welretixRestClient.SendDeviceIncident(ticketitem.Subject, ticketitem.Discription, ticketitem.NotificationType, "", ticketitem.WarningType, ticketitem.Priority, ticketitem.Impact) != null)
                    {
                        _logger.LogInformation($"#LIMITS SendDeviceIncidents Incident erstellt subject:{ticketitem.Subject} - description:{ticketitem.Discription} - NotificationType:{ticketitem.NotificationType} - WarningType:{ticketitem.WarningType} - Priority:{ticketitem.Priority} - Impact:{ticketitem.Impact}");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SendDeviceIncidents EX: " + ex.Message);
                if (IsInit)
                {
                    try
                    {
                        // The socket call reports success by returning null. The comparison turns
                        // a null reply into true and any returned object into false.
                        var success = await _client2.SendTikets(ticketDtos) == null;
                        return success;
                    }
                    catch
                    {
                        // A throwing socket call marks the connection as not ready. No reconnect
                        // is started here, so the socket stays unused until something else calls
                        // Init.
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            try
            {
                // Offline route: the list goes straight to the socket with the same
                // null-means-success reading.
                var success = await _client2.SendTikets(ticketDtos) == null;
                return success;
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        // Reached only when offline with no ready socket. Nothing is sent, and no reconnect is
        // started.
        return false;
    }
    /// <summary>
    /// Plain REST call with no offline check and no socket fallback. Any exception is read as
    /// false.
    /// </summary>
    public async Task<bool> CheckDeviceEmergencySettings()
    {
        try
        {
            return await GlobalData.welretixRestClient.CheckDeviceEmergencySettings();
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// REST only, regardless of _isOffline. An exception gives null, so callers must handle a null
    /// list.
    /// </summary>
    public async Task<List<GatewayReport>> GetSlavesWithIdioms()
    {
        try
        {
            return await GlobalData.hardwareRestClient.GetSlavesWithIdioms();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// REST only, regardless of _isOffline. An exception gives null.
    /// </summary>
    public async Task<List<DeviceActionButtonDto>> GetRelevantDeviceFilteredActionButtons()
    {
        try
        {
            return await GlobalData.welretixRestClient.GetRelevantDeviceFilteredActionButtons();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Online, the REST call has no try. Its exceptions reach the caller, and only a false reply
    /// leads on to the socket.
    /// </summary>
    public async Task<bool> AddDeviceEvent(TaskEventCreationModel taskEvent)
    {
        if (!_isOffline)
        {
            // A true REST reply ends the method. A false reply is treated as failure and, when
            // IsInit is true, the event is sent again over the socket.
            if (await GlobalData.welretixRestClient.AddDeviceEvent(taskEvent))
            {
                return true;
            }
            if (IsInit)
            {
                CancellationTokenSource cTokenSource = new CancellationTokenSource();
                cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                try
                {
                    return await _client2.AddDeviceEvent(taskEvent, cTokenSource.Token);
                }
                catch
                {
                    // A failing socket call leaves IsInit as it is and starts a background
                    // reconnect. Init resets IsInit from the connect result.
                    _ = Task.Factory.StartNew(async () =>
                    {
                        await Init();
                    });
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.AddDeviceEvent(taskEvent, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        else
        {
            // Offline with no ready socket: _selfCount becomes 15000, the event is dropped and
            // false is returned. No reconnect is started here.
            _selfCount = 15000;
            return false;
        }
    }
    /// <summary>
    /// Standard ladder: REST online, the socket after a REST exception when IsInit is true, and a
    /// background Init when the socket throws. Every failure returns default, which is null for
    /// this DTO type.
    /// </summary>
    public async Task<WarnLimitsDto> UpdateWarnLimits(WarnLimitsDto warnLimitsDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateWarnLimits(warnLimitsDto);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateWarnLimits(warnLimitsDto, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return default;
                    }
                }
                else
                {
                    // REST failed and the socket is not ready. null comes back, and no reconnect
                    // is started.
                    return default;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateWarnLimits(warnLimitsDto, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return default;
            }
        }
        return default;
    }
    /// <summary>
    /// Sends the service list and returns the stored version. On failure the two routes differ:
    /// online, a throwing socket call clears IsInit; offline, it starts Init in the background.
    /// Both return null.
    /// </summary>
    public async Task<List<ServiceDto>> UpdateServices(List<ServiceDto> services)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateServices(services);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateServices(services, cTokenSource.Token);
                    }
                    catch
                    {
                        // Clearing IsInit here means later calls skip the socket until a reconnect
                        // succeeds.
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateServices(services, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return default;
            }
        }
        return default;
    }
    /// <summary>
    /// Works on a copy of info. LastUpdateCheck is stamped with the current local time, and the
    /// caller's object is left unchanged. REST and the socket both receive the same copy, so both
    /// carry the same timestamp.
    /// </summary>
    public async Task<bool> UpdateDeviceWindowsUpdateInfo(DeviceWindowsUpdateInfo info)
    {
        // All seven update JSON fields, DeviceId and the Windows 11 check flag are copied as they
        // are. Only LastUpdateCheck is replaced with DateTimeOffset.Now.
        DeviceWindowsUpdateInfo DeviceWindowsUpdateInfo = new DeviceWindowsUpdateInfo()
        {
            BlacklistedUpdatesJson = info.BlacklistedUpdatesJson,
            DeviceId = info.DeviceId,
            InstalledUpdatesJson = info.InstalledUpdatesJson,
            LastUpdateCheck = DateTimeOffset.Now,
            NotInstalledUpdatesJson = info.NotInstalledUpdatesJson,
            OptionalUpdatesJson = info.OptionalUpdatesJson,
            RecurringUpdatesJson = info.RecurringUpdatesJson,
            Windows11UpdateCheck = info.Windows11UpdateCheck,
            Windows11UpdateCheckJson = info.Windows11UpdateCheckJson,
        };
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceWindowsUpdateInfo(DeviceWindowsUpdateInfo);
            }
            catch
            {
                // After a REST exception, the socket gets the same stamped copy within 70 seconds.
                // A failing socket call starts Init in the background instead of clearing IsInit.
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateDeviceWindowsUpdateInfo(DeviceWindowsUpdateInfo, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateDeviceWindowsUpdateInfo(DeviceWindowsUpdateInfo, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only. ct reaches the REST client, and offline or after an exception the result is null
    /// with no socket attempt.
    /// </summary>
    public async Task<List<WindowsUpdateData>> GetDeviceUpdateInfoBlacklist(CancellationToken ct = default)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetDeviceUpdateInfoBlacklist(ct);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }


    /// <summary>
    /// Copies DeviceId and OptionalFeaturesJson into a new DTO stamped with the current time,
    /// leaving ofInfo unchanged. Only REST is used, so offline or an exception gives false.
    /// </summary>
    public async Task<bool> UpdateDeviceOptionalFeatures(DeviceWindowsOptionalFeaturesDto ofInfo)
    {
        DeviceWindowsOptionalFeaturesDto DeviceWindowsOptionalFeaturesInfo = new DeviceWindowsOptionalFeaturesDto()
        {
            DeviceId = ofInfo.DeviceId,
            OptionalFeaturesJson = ofInfo.OptionalFeaturesJson,
            LastOptionalFeaturesCheck = DateTimeOffset.Now,
        };
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceOptionalFeatures(DeviceWindowsOptionalFeaturesInfo);
            }
            catch { }
        }
        return false;
    }

    /// <summary>
    /// REST only, sending aofInfo as it is. Offline or a swallowed exception gives false.
    /// </summary>
    public async Task<bool> UpdateDeviceAppOptionalFeatures(DeviceWindowsOptionalAppFeaturesDto aofInfo)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceAppOptionalFeatures(aofInfo);
            }
            catch { }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    public async Task<ServiceSchein> GetDeviceServiceSchein()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetDeviceServiceSchein();
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// REST only. Offline or a swallowed exception gives false, and no socket route exists for this
    /// request.
    /// </summary>
    public async Task<bool> RolloutBareMetalImage(string imageName)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.RolloutBareMetalImage(imageName);
            }
            catch { }
        }
        return false;
    }

    /// <summary>
    /// Reports the given user name. Unlike most methods, a REST exception with no ready socket
    /// still starts Init in the background, so a later call can use the socket. Offline, a failing
    /// socket call only clears IsInit.
    /// </summary>
    public async Task<bool> UpdateDeviceRemoteUser(string currentUser)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceRemoteUser(currentUser);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateDeviceRemoteUser(currentUser, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    _ = Task.Factory.StartNew(async () =>
                    {
                        await Init();
                    });
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateDeviceRemoteUser(currentUser, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// REST receives both version and name, but both socket routes send version alone. Online, a
    /// failing socket call clears IsInit. Offline, it starts Init in the background instead.
    /// </summary>
    public async Task<bool> UpdateDeviceOsVersion(string version, string name)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceOsVersion(version, name);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        // Only the version string and the timed token go over the socket.
                        return await _client2.UpdateDeviceOsVersion(version, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateDeviceOsVersion(version, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// REST only, sent for GlobalData.DeviceId with the given text. Offline or any exception gives
    /// false.
    /// </summary>
    public async Task<bool> UpdateDeviceAnyDeskData(string anyDeskData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceAnyDeskData(GlobalData.DeviceId, anyDeskData);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// REST only, sent for GlobalData.DeviceId. ct reaches the REST client, and offline or any
    /// exception gives false.
    /// </summary>
    public async Task<bool> UpdateDeviceRustDeskData(string anyDeskData, CancellationToken ct = default)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceRustDeskData(GlobalData.DeviceId, anyDeskData, ct);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Sends the device model over REST. After a REST exception with IsInit true, the socket gets
    /// the model within 70 seconds. A failing socket call starts Init in the background and returns
    /// false. The offline route uses the same socket step.
    /// </summary>
    public async Task<bool> UpdateDevice(DeviceUpdateModel model)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDevice(model);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateDevice(model, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateDevice(model, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateDevice(model, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Both socket routes clear IsInit when the socket call throws, without starting a reconnect.
    /// false comes back on every failure.
    /// </summary>
    public async Task<bool> UpdateAdapters(List<AdapterDto> adapterDtos)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateAdapters(adapterDtos);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateAdapters(adapterDtos, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateAdapters(adapterDtos, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateLocalUsers(List<UserNameDto> localUsers)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceLocalUsers(localUsers);
            }
            catch { }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateDeviceName(string newDeviceName)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceName(newDeviceName);
            }
            catch { }
        }
        return false;
    }

    /// <summary>
    /// A REST exception with no ready socket starts Init in the background. A throwing socket call
    /// clears IsInit instead. Both cases return false.
    /// </summary>
    public async Task<bool> SetPowerState(DeviceDtoWithPowerState device)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SetPowerState(device);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.SetPowerState(device, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    _ = Task.Factory.StartNew(async () =>
                    {
                        await Init();
                    });
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.SetPowerState(device, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// REST asks the remote client to set the key without passing one. The fallback reads the key
    /// stored under the name AgentDeviceKey through Utils.GetKey. It sends that key over the socket
    /// only when the key is non-empty and IsInit is true; otherwise false. Offline, this fallback
    /// runs directly, without trying REST.
    /// </summary>
    public async Task<bool> SetDeviceKey()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.remoteRestClient.SetDeviceKey();
            }
            catch
            {
                // Reached after a REST exception. A missing or empty stored key ends in false
                // before IsInit is consulted.
                string key = null;
                key = Utils.GetKey("AgentDeviceKey");
                if (!string.IsNullOrEmpty(key))
                {
                    if (IsInit)
                    {
                        CancellationTokenSource cTokenSource = new CancellationTokenSource();
                        cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                        try
                        {
                            return await _client2.SetDeviceKey(key, cTokenSource.Token);
                        }
                        catch
                        {
                            // A throwing socket call clears IsInit, so later key requests skip the
                            // socket until a reconnect.
                            IsInit = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else
        {
            // Offline route: the same stored-key lookup and socket send as the fallback above,
            // with the same false results for a missing key or an unready socket.
            string key = null;
            key = Utils.GetKey("AgentDeviceKey");
            if (!string.IsNullOrEmpty(key))
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.SetDeviceKey(key, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Standard ladder with IsInit cleared after a socket exception. Every failure returns false,
    /// and no reconnect is started here.
    /// </summary>
    public async Task<bool> SendSecurityState(SecurityState state)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendSecurityState(state);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.SendSecurityState(state, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.SendSecurityState(state, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// In GALRINOR test mode REST is always used, whatever the offline state, and there is no socket
    /// fallback.
    /// </summary>
    public async Task<galrinorTicketDto> SendDeviceTicket(CreateDeviceTicketDto ticketDto)
    {
        // Writes a marker line to the console on every call, whatever the mode.
        Console.WriteLine("SendDeviceTicket");
        if (!GlobalData.IsGALRINORTest)
        {
            if (!_isOffline)
            {
                try
                {
                    return await GlobalData.welretixRestClient.SendDeviceTicket(ticketDto);
                }
                catch
                {
                    // Online, a REST failure sets _selfCount to 15000 and returns null. The socket
                    // is not tried in this branch.
                    _selfCount = 15000;
                    return null;
                }
            }
            else if (IsInit)
            {
                CancellationTokenSource cTokenSource = new CancellationTokenSource();
                cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                try
                {
                    // Offline route: the whole ticket DTO goes over the socket within 70 seconds.
                    // An exception clears IsInit and yields null.
                    return await _client2.SendDeviceTicket(ticketDto, cTokenSource.Token);
                }
                catch
                {
                    IsInit = false;
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        else
        {
            try
            {
                return await GlobalData.welretixRestClient.SendDeviceTicket(ticketDto);
            }
            catch
            {
                return null;
            }
        }
    }
    /// <summary>
    /// Only the REST call can produce a comment. Offline, or after a REST exception, the method
    /// returns null.
    /// </summary>
    public async Task<CommentDto> SendTicketComment(CreateCommentDto commentDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.welretixRestClient.SendDeviceComment(commentDto);
            }
            catch
            {
                if (IsInit)
                {
                    try
                    {
                        return default;
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }

                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Only REST can return upload progress. Offline or after a REST exception, every path returns
    /// default, which is null for this model.
    /// </summary>
    public async Task<PartialUploadInfoModel> UploadAttachmentPartial(PartialAttachmentPackageModel uploadModel)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.welretixRestClient.UploadAttachmentPartial(uploadModel);
            }
            catch
            {
                if (IsInit)
                {
                    try
                    {
                        return default;
                    }
                    catch
                    {
                        IsInit = false;
                        return default;
                    }
                }
                return default;
            }
        }
        else if (IsInit)
        {
            try
            {
                return default;
            }
            catch
            {
                IsInit = false;
                return default;
            }
        }
        return default;
    }
    /// <summary>
    /// Only REST, queried for GlobalData.DeviceId, can return mappings. Every other path returns
    /// default, which is null.
    /// </summary>
    public async Task<List<DeploymentMappingDto>> GetMonitoredDeploymentMappings()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetMonitoredDeploymentMappings(GlobalData.DeviceId);
            }
            catch
            {
                if (IsInit)
                {
                    try
                    {
                        return default;
                    }
                    catch
                    {
                        IsInit = false;
                        return default;
                    }
                }
                return default;
            }
        }
        else if (IsInit)
        {
            try
            {
                return default;
            }
            catch
            {
                IsInit = false;
                return default;
            }
        }
        return default;
    }

    /// <summary>
    /// Only REST can report success. Every other path returns default, which is false.
    /// </summary>
    public async Task<bool> SendDeviceErrorLogs(List<DeviceErrorLogDto> errorLogs)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendDeviceErrorLogs(errorLogs);
            }
            catch
            {
                if (IsInit)
                {
                    try
                    {
                        return default;
                    }
                    catch
                    {
                        IsInit = false;
                        return default;
                    }
                }
                return default;
            }
        }
        else if (IsInit)
        {
            try
            {
                return default;
            }
            catch
            {
                IsInit = false;
                return default;
            }
        }
        return default;
    }

    /// <summary>
    /// Only REST can return credentials. Offline or after a REST exception, the result is default,
    /// which is null.
    /// </summary>
    public async Task<DeviceGatewayFolderCredentialsDto> GetGatewayFolderCredentialsForDevice(DeviceGatewayFolderCredentialsDto _dto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetGatewayFolderCredentialsForDevice(_dto);
            }
            catch
            {
                if (IsInit)
                {
                    try
                    {
                        return default;
                    }
                    catch
                    {
                        IsInit = false;
                        return default;
                    }
                }
                return default;
            }
        }
        else if (IsInit)
        {
            try
            {
                return default;
            }
            catch
            {
                IsInit = false;
                return default;
            }
        }
        return default;
    }
    /// <summary>
    /// Only REST can start an upload. Every other path returns default, which is null.
    /// </summary>
    public async Task<PartialUploadInfoModel> InitAttachmentUpload(UploadAttachmentModel uploadModel)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.welretixRestClient.InitAttachmentUpload(uploadModel);
            }
            catch
            {
                if (IsInit)
                {
                    try
                    {
                        return default;
                    }
                    catch
                    {
                        IsInit = false;
                        return default;
                    }
                }
                return default;
            }
        }
        else if (IsInit)
        {
            try
            {
                return default;
            }
            catch
            {
                IsInit = false;
                return default;
            }
        }
        return default;
    }
    /// <summary>
    /// Creates an incident from the DTO's name, description, warning type, priority and impact,
    /// plus the notification type and its addition.
    /// </summary>
    public async Task<galrinorTicketDto> SendDeviceIncident(CreateDeviceTicketDto ticketDto, TicketCustomNotificationType notificationType, string notificationTypeAddition = "")
    {
        Console.WriteLine("SendDeviceIncident");
        // The caller's ticketDto is stamped with this device's hardware, reseller, customer and
        // group ids before routing, so the object changes even when nothing is sent. A null
        // CustomerId or GroupId becomes Guid.Empty.
        ticketDto.HardwareId = GlobalData.DeviceId;
        ticketDto.ResellerId = GlobalData.ResellerId;
        ticketDto.CustomerId = GlobalData.CustomerId ?? Guid.Empty;
        ticketDto.CustomerGroupId = GlobalData.GroupId ?? Guid.Empty;
        if (!GlobalData.IsGALRINORTest)
        {
            if (!_isOffline)
            {
                galrinorTicketDto galriNorTicket = null;

                try
                {
                    // A REST exception is swallowed, so a throw and a null reply both lead to the
                    // failure branch below.
                    galriNorTicket = await GlobalData.welretixRestClient.SendDeviceIncident(ticketDto.Name, ticketDto.Description, notificationType, notificationTypeAddition, ticketDto.WarningType, ticketDto.Priority, ticketDto.Impact);
                }
                catch
                {
                }
                if (galriNorTicket != null)
                {
                    return galriNorTicket;
                }
                // Online failure: _selfCount becomes 15000 and null is returned. The socket is not
                // tried here, even when IsInit is true.
                _selfCount = 15000;
                return null;
            }
            else if (IsInit)
            {
                CancellationTokenSource cTokenSource = new CancellationTokenSource();
                cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                try
                {
                    // Offline route: the stamped DTO, not the separate notification arguments,
                    // goes over the socket. notificationType and notificationTypeAddition are not
                    // sent on this route.
                    return await _client2.SendDeviceIncident(ticketDto, cTokenSource.Token);
                }
                catch
                {
                    IsInit = false;
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        else
        {

            try
            {
                // Test mode always uses REST and passes an empty addition, so
                // notificationTypeAddition has no effect in this mode.
                return await GlobalData.welretixRestClient.SendDeviceIncident(ticketDto.Name, ticketDto.Description, notificationType, "", ticketDto.WarningType, ticketDto.Priority, ticketDto.Impact);
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Records an update status. The timed source is created before IsInit is checked, and the
    /// socket call receives the source itself, not its Token. Offline with no ready socket, Init
    /// starts in the background and false is returned.
    /// </summary>
    public async Task<bool> InsertIntelUpdateStatus(IntelUpdateStatusDto dto)
    {

        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertIntelUpdateStatus(dto);
            }
            catch
            {
                CancellationTokenSource cTokenSource = new CancellationTokenSource();
                cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                if (IsInit)
                {
                    try
                    {
                        return await _client2.InsertIntelUpdateStatus(dto, cTokenSource);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            if (IsInit)
            {
                try
                {
                    return await _client2.InsertIntelUpdateStatus(dto, cTokenSource);
                }
                catch
                {
                    IsInit = false;
                    return false;
                }
            }
            else
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    return await Init();
                });
                return false;
            }
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> InsertDeviceUpdateStatus(DeviceUpdateStatusDto dto)
    {

        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertDeviceUpdateStatus(dto);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only with no arguments. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateAllAutomatedUserWithRandomPassword()
    {

        if (!_isOffline)
        {
            try
            {
                bool res = await GlobalData.hardwareRestClient.UpdateAllAutomatedUserWithRandomPassword();
                return res;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }
    /// <summary>
    /// REST only. userName, isAdmin and withBackup go to the REST client unchanged; offline or any
    /// exception gives false.
    /// </summary>
    public async Task<bool> CreateAutomatedRandomUser(string userName, bool isAdmin, bool withBackup = false)
    {

        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.CreateAutomatedRandomUser(userName, isAdmin, withBackup);
            }
            catch
            {
                return false;
            }
        }

        return false;
    }
    /// <summary>
    /// Standard ladder: REST, then the socket within 70 seconds when IsInit is true, with IsInit
    /// cleared when the socket throws. Only powerState is sent on either route.
    /// </summary>
    public async Task<bool> SavePowerState(DeviceDtoWithPowerState powerState, bool state = false)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SavePowerState(powerState);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.SavePowerState(powerState, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.SavePowerState(powerState, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Online, REST alone decides the result. A null reply, a false reply and an exception all give
    /// false, and the socket is not tried. The REST client receives deviceId then taskId, while the
    /// socket client receives taskId then deviceId.
    /// </summary>
    public async Task<bool> RemoveCred(Guid taskId, Guid deviceId)
    {
        if (!_isOffline)
        {
            bool? answer = null;
            try
            {
                answer = await GlobalData.remoteRestClient.RemoveCred(deviceId, taskId);
            }
            catch
            {
            }
            // answer is a bool?, so true comes back only for a non-null true reply. A swallowed
            // exception leaves it null.
            return answer != null && answer.Value == true;
        }


        // Offline route only, because the online branch has already returned. A throwing socket
        // call clears IsInit.
        if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.RemoveCred(taskId, deviceId, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Standard ladder with IsInit cleared after a socket exception. The log entry goes unchanged
    /// to either route.
    /// </summary>
    public async Task<bool> InsertWindowsEventLogData(WindowsEventLog log)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertWindowsEventLogData(log);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.InsertWindowsEventLogData(log, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertWindowsEventLogData(log, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Standard ladder with IsInit cleared after a socket exception. The USB list goes unchanged to
    /// either route.
    /// </summary>
    public async Task<bool> InsertUsbDataList(List<USBDeviceInfo> info)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertUsbDataList(info);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.InsertUsbDataList(info, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertUsbDataList(info, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Online, the REST call has no try. An exception reaches the caller, and the socket is not
    /// tried. Offline uses the socket within 70 seconds and clears IsInit on failure.
    /// </summary>
    public async Task<bool> InsertNewServices(List<ServiceDto> services)
    {
        if (!_isOffline)
        {
            bool res = await GlobalData.hardwareRestClient.InsertNewServices(services);
            return res;
        }


        if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertNewServices(services, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Standard ladder with IsInit cleared after a socket exception. Every failure returns false.
    /// </summary>
    public async Task<bool> InsertNewReports(List<ReportDto> reports)
    {
        if (!_isOffline)
        {
            try
            {
                bool res = await GlobalData.hardwareRestClient.InsertNewReports(reports);
                return res;
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.InsertNewReports(reports, cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertNewReports(reports, cTokenSource.Token);
            }
            catch
            {
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Like the other report senders, but a throwing socket call also sets _selfCount to 15000
    /// along with clearing IsInit.
    /// </summary>
    public async Task<bool> InsertDevicePowerReport(DevicePowerReportDto report)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertDevicePowerReport(report);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.InsertDevicePowerReport(report, cTokenSource.Token);
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertDevicePowerReport(report, cTokenSource.Token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs synchronously and touches only the in-memory ChangeHistoryCache, with no REST or socket
    /// traffic. It returns false when the controller or its cache is missing, or when the input is
    /// null or empty. Otherwise it returns true, even when every item was already present.
    /// </summary>
    public bool InsertDeviceChangeHistory(List<DeviceChangeHistoryItem> historyItems)
    {
        try
        {
            // Immer in den lokalen Cache des ChangeHistoryController schreiben
            var cache = welreTix.netcore.GlobalData.ChangeHistoryControllerInstance?.ChangeHistoryCache;
            if (cache == null || historyItems == null || historyItems.Count == 0)
                return false;

            // Keys of the existing cache are built once, so each incoming item costs one hash
            // lookup. Incoming items are not checked against each other, so two equal new items
            // are both appended.
            var existingKeys = new HashSet<string>(
                cache.Select(x => BuildKey(x))
            );

            // Example: the cache holds key A|B|C|D, and the input has items keyed A|B|C|D and
            // A|B|E|D. Only the second passes the filter and is appended, and the method returns
            // true.
            var newItems = historyItems
                .Where(x => !existingKeys.Contains(BuildKey(x)))
                .ToList();

            if (newItems.Count > 0)
                cache.AddRange(newItems);

            return true;
        }
        catch (Exception ex)
        {
            // Any exception during the merge is logged with its full text, including the stack,
            // and reported as false. Items already appended stay in the cache.
            _logger.LogError("InsertDeviceChangeHistory: " + ex);
            return false;
        }
    }

    /// <summary>
    /// The de-duplication identity is type, change type, annotation and version, joined by '|'. No
    /// other fields take part. A null field formats as empty text, so a null and an empty
    /// Annotation give the same key.
    /// </summary>
    private string BuildKey(DeviceChangeHistoryItem item)
    {
        return $"{item.HistoryItemType}|{item.HistoryItemChangeType}|{item.Annotation}|{item.VersionInfo}";
    }

    /// <summary>
    /// Every failure path sets _selfCount to 15000 and clears IsInit before returning null. This
    /// includes a null socket reply and a REST exception with no ready socket.
    /// </summary>
    public async Task<List<WarnLimitsDto>> InsertAvailableWarnlimits(List<WarnLimitsDto> limits)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertAvailableWarnlimits(limits);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        var result = await _client2.InsertAvailableWarnlimits(limits, cTokenSource.Token);
                        // A null socket reply is treated like an exception, so the connection is
                        // marked not ready.
                        if (result != null)
                        {
                            return result;
                        }
                        else
                        {
                            _selfCount = 15000;
                            IsInit = false;
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var result = await _client2.InsertAvailableWarnlimits(limits, cTokenSource.Token);
                if (result != null)
                {
                    return result;
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            IsInit = false;
            return null;
        }
    }

    /// <summary>
    /// Fetches the init configuration. A socket reply whose Id is Guid.Empty counts as no
    /// configuration and returns null without touching IsInit. A null reply or an exception sets
    /// _selfCount to 15000 and clears IsInit.
    /// </summary>
    public async Task<IntelvProConfigurationDto> GetIntelvProInitConfig()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetIntelvProInitConfig();
            }
            catch
            {
                _isOffline = false;
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        var result = await _client2.GetIntelvProInitConfig(cTokenSource.Token);
                        if (result != null)
                        {
                            // Guid.Empty here means the server sent an empty placeholder. It is
                            // reported to the caller as null, the same as no configuration.
                            if (result.Id == Guid.Empty)
                            {
                                return null;
                            }
                            return result;
                        }
                        else
                        {
                            _selfCount = 15000;
                            IsInit = false;
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var result = await _client2.GetIntelvProInitConfig(cTokenSource.Token);
                if (result != null)
                {
                    if (result.Id == Guid.Empty)
                    {
                        return null;
                    }
                    return result;
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            // Offline with no ready socket, the flags are still reset and null is returned without
            // a reconnect.
            _selfCount = 15000;
            IsInit = false;
            return null;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> SetIntelvProDeviceFeatureConfig(IntelvProFeatureConfigurationsDto featureData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SetIntelvProDeviceFeatureConfig(featureData);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Same rules as GetIntelvProInitConfig: a socket reply with an empty Id becomes null, and a
    /// null reply or exception resets IsInit and sets _selfCount.
    /// </summary>
    public async Task<IntelvProFeatureConfigurationsDto> GetIntelvProDeviceFeatureConfig()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetIntelvProDeviceFeatureConfig();
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        var result = await _client2.GetIntelvProDeviceFeatureConfig(cTokenSource.Token);
                        if (result != null)
                        {
                            if (result.Id == Guid.Empty)
                            {
                                return null;
                            }
                            return result;
                        }
                        else
                        {
                            _selfCount = 15000;
                            IsInit = false;
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var result = await _client2.GetIntelvProDeviceFeatureConfig(cTokenSource.Token);
                if (result != null)
                {
                    if (result.Id == Guid.Empty)
                    {
                        return null;
                    }
                    return result;
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            IsInit = false;
            return null;
        }
    }

    /// <summary>
    /// REST only, asked on behalf of targetDeviceId. Offline or after an exception the result is
    /// null.
    /// </summary>
    public async Task<IntelvProDeviceConfigurationInfoDto> GetIntelvProDeviceConfigurationInfoForGateWay(Guid targetDeviceId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetIntelvProDeviceConfigurationInfoByGateway(targetDeviceId);
            }
            catch
            {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Same ladder as the other configuration getters: an empty Id maps to null, and a null or
    /// throwing socket reply resets IsInit and sets _selfCount.
    /// </summary>
    public async Task<IntelvProDeviceConfigurationInfoDto> GetIntelvProDeviceConfigurationInfo()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetIntelvProDeviceConfigurationInfo();
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        var result = await _client2.GetIntelvProDeviceConfigurationInfo(cTokenSource.Token);
                        if (result != null)
                        {
                            if (result.Id == Guid.Empty)
                            {
                                return null;
                            }
                            return result;
                        }
                        else
                        {
                            _selfCount = 15000;
                            IsInit = false;
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var result = await _client2.GetIntelvProDeviceConfigurationInfo(cTokenSource.Token);
                if (result != null)
                {
                    if (result.Id == Guid.Empty)
                    {
                        return null;
                    }
                    return result;
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            IsInit = false;
            return null;
        }
    }

    /// <summary>
    /// Standard ladder. A throwing socket call sets _selfCount to 15000 and clears IsInit.
    /// </summary>
    public async Task<bool> InsertEvoltBackupData(EvoltBackupData backupData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertEvoltBackupData(backupData);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.InsertEvoltBackupData(backupData, cTokenSource.Token);
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertEvoltBackupData(backupData, cTokenSource.Token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    public async Task<DeviceBackupSettingsDto> InsertDeviceBackupSettings(DeviceBackupSettingsDto settingsData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertDeviceBackupSettings(settingsData);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Online, REST alone is used and an exception gives false. Offline with IsInit, the socket
    /// call has no timeout and no try, so its exceptions reach the caller. Offline without IsInit,
    /// Init starts in the background.
    /// </summary>
    public async Task<bool> ReNewAdapters(List<AdapterDto> adapters)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.ReNewAdapters(adapters);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            if (IsInit)
            {
                return await _client2.ReNewAdapters(adapters);
            }
            _ = Task.Factory.StartNew(async () =>
            {
                return await Init();
            });
            return false;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> ReNewGatewayFolders(List<DeviceImageFilesFolderDto> foldersDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.ReNewGatewayFolders(foldersDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateImageFileFolderNetworkState(DeviceImageFilesFolderDto folderDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateImageFileFolderNetworkState(folderDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Standard ladder. A throwing socket call sets _selfCount to 15000 and clears IsInit.
    /// </summary>
    public async Task<bool> InsertOrUpdateAmtStatus(IntelvProDeviceInfoDto amtDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateAmtStatus(amtDto);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.InsertOrUpdateAmtStatus(amtDto, cTokenSource.Token);
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.InsertOrUpdateAmtStatus(amtDto, cTokenSource.Token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> InsertOrUpdateDeviceScreens(List<NewDeviceScreenDto> screensDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateDeviceScreens(screensDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> InsertOrUpdateChocoDeviceInfos(ChocoDeviceInfoDto chocoDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateChocoDeviceInfo(chocoDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateSearchResultChocoDeviceInfo(ChocoDeviceInfoDto chocoDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateSearchResultChocoDeviceInfo(chocoDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    public async Task<DeviceGpoBackupDto> GetDeviceGpoBackup()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetDeviceGpoBackupData();
            }
            catch
            {
                return null;
            }
        }

        return null;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> RemoveLastGpoReport()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.RemoveLastGPOReport();
            }
            catch
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> InsertOrUpdateDeviceGpoBackup(DeviceGpoBackupDto backupDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateGpoBackupData(backupDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Sends a deployment mapping. Before any sending, a mapping whose IsDeployed is set is removed
    /// from GlobalData.DeploymentQueue when ReceiverFlag is WithDeployment or All. That removal
    /// happens whether or not the update later succeeds. forceFalse and ct reach only the REST
    /// call.
    /// </summary>
    public async Task<bool> UpdateDeploymentMapping(DeploymentMappingDto mappingDto, bool forceFalse = false, CancellationToken ct = default)
    {
        if (mappingDto.IsDeployed != null)
        {
            if (GlobalData.ReceiverFlag == HubInitState.WithDeployment || GlobalData.ReceiverFlag == HubInitState.All)
            {
                await GlobalData.DeploymentQueue.RemoveDeployment(mappingDto.DeploymentDataID);
            }
        }

        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeploymentMapping(mappingDto, forceFalse, ct);
            }
            catch
            {
                if (IsInit)
                {
                    // Before a socket send, while DeploymentControllerWaitForRestart is set: a
                    // mapping with IsDeployed null clears the flag, and any other mapping is
                    // stored in SavedMappingForDeployment. The REST route leaves these globals
                    // unchanged.
                    if (GlobalData.DeploymentControllerWaitForRestart)
                    {
                        if (mappingDto.IsDeployed == null)
                        {
                            GlobalData.DeploymentControllerWaitForRestart = false;
                        }
                        else
                        {
                            GlobalData.SavedMappingForDeployment = mappingDto;
                        }
                    }
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.UpdateDeploymentMapping(mappingDto, cTokenSource.Token);
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            // The offline route applies the same restart bookkeeping before its socket send.
            if (GlobalData.DeploymentControllerWaitForRestart)
            {
                if (mappingDto.IsDeployed == null)
                {
                    GlobalData.DeploymentControllerWaitForRestart = false;
                }
                else
                {
                    GlobalData.SavedMappingForDeployment = mappingDto;
                }
            }
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.UpdateDeploymentMapping(mappingDto, cTokenSource.Token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Only REST can return a real answer. Offline or after a REST exception, every path returns
    /// the text ERROR, so callers must compare against it rather than check for null.
    /// </summary>
    public async Task<string> CheckWOLBySubDevice(CheckWOLDataDto checkWOLDataDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.CheckWOLBySubDevice(checkWOLDataDto);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return "ERROR";
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return "ERROR";
                    }
                }
                else
                {
                    return "ERROR";
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return "ERROR";
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return "ERROR";
            }
        }
        return "ERROR";
    }
    /// <summary>
    /// Only REST can report true. Offline or after a REST exception, every path returns false.
    /// </summary>
    public async Task<bool> UpdateWebSiteStatus(WebSiteAppDto websiteAppDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateWebSiteStatus(websiteAppDto);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return false;
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return false;
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }

        return false;
    }
    /// <summary>
    /// Every path that does not succeed sets _selfCount to 15000 and clears IsInit. This includes a
    /// REST exception while the socket was already not ready, and the offline case without a
    /// socket.
    /// </summary>
    public async Task<bool> ActivateAssigmentModelByPosition(Guid orderPositionID)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.ActivateAssigmentModelByPosition(orderPositionID);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.ActivateAssigmentModelByPosition(orderPositionID, cTokenSource.Token);
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.ActivateAssigmentModelByPosition(orderPositionID, cTokenSource.Token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }
        else
        {
            _selfCount = 15000;
            IsInit = false;
            return false;
        }
    }
    /// <summary>
    /// deviceId reaches only REST. The socket call receives the timed source itself. A failing
    /// socket call starts Init in the background and returns null.
    /// </summary>
    public async Task<List<AdapterDto>> GetAdaptersWithoutReports(Guid deviceId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetAdaptersWithoutReports(deviceId);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.GetAdaptersWithoutReports(cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.GetAdaptersWithoutReports(cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// A result comes only from REST, for the given deviceId. Offline, or after a REST exception,
    /// the method returns null.
    /// </summary>
    public async Task<List<DeviceToPing>> GetPingDevicesWithAdapters(Guid deviceId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetPingDevicesWithAdapters(deviceId);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        await _client2.GetAdapters(cTokenSource.Token);
                    }
                    catch
                    {
                        IsInit = false;
                    }
                }
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// REST only, through the remote client. Offline or after an exception the result is null.
    /// </summary>
    public async Task<List<string>> GetAdaptersIp(Guid deviceId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.remoteRestClient.GetAdaptersIp(deviceId);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateDeviceWakeOnLan(WakeOnLanUpdateDto wolDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceWakeOnLan(wolDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// REST only with the four values passed separately. Unlike the overload that takes a request
    /// object, a failure gives null with no socket attempt.
    /// </summary>
    public async Task<RemoteRoom> GetRoomForBasicDevice(Guid deviceId, Guid ticketId, bool isReboot, RemoteEnums.SessionsEnum? enums = null)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.remoteRestClient.GetRoomForBasicDevice(deviceId, ticketId, isReboot, enums);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateHeartbeatDataIsInRange(Guid deviceId, bool isReboot)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateHeartbeatDataIsInRange(deviceId, isReboot);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> CheckOrSetDeviceLicense()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.CheckOrSetDeviceLicense();
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Two REST steps: fetch the device's company, then apply all settings for its CompanyId. A
    /// null company skips the second call and gives false. An exception in either step also gives
    /// false.
    /// </summary>
    public async Task<bool> ApplyAllSettingsForCurrentDevice()
    {
        if (!_isOffline)
        {
            try
            {
                CompanyShortInfoDto _dto = await GlobalData.welretixRestClient.GetDeviceCompany();

                if (_dto != null)
                {
                    return await GlobalData.hardwareRestClient.ApplyAllSettingsForCurrentDevice(_dto.CompanyId);
                }
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// wasError tells a REST exception apart from a REST null reply. Only the exception leads to
    /// the socket, and a null reply is returned as it is.
    /// </summary>
    public async Task<string> GetWatcher()
    {
        if (!_isOffline)
        {
            string dtos = null;
            int wasError = 0;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetWatcher();
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        // The socket reply is returned without a null check. A throwing call sets
                        // _selfCount to 15000 and clears IsInit.
                        dtos = await _client2.GetWatcher(cTokenSource.Token);
                        return dtos;
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return dtos;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.GetWatcher(cTokenSource.Token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Fetches the device's warn limits, with each limit's entries ordered by Level when they come
    /// from REST.
    /// </summary>
    public async Task<List<WarnLimitsDto>> GetWarnLimitsForDevice()
    {
        if (!_isOffline)
        {
            List<WarnLimitsDto> dtos = null;
            int wasError = 0;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetWarnLimitsForDevice();
                // A null REST reply makes this loop throw NullReferenceException. The catch turns
                // that into wasError = 1, so a null reply also leads to the socket fallback.
                foreach (WarnLimitsDto limit in dtos)
                {
                    if (limit.WarnlimitList != null)
                    {
                        // Levels are sorted ascending, so levels 3, 1, 2 become 1, 2, 3. OrderBy
                        // is stable, so equal levels keep their order. A null WarnlimitList is
                        // left as null, and socket replies below are not sorted.
                        limit.WarnlimitList = limit.WarnlimitList.OrderBy(x => x.Level).ToList();
                    }
                }
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetWarnLimitsForDevice(cTokenSource.Token);
                        // An empty socket list is reported as null, the same as no reply. Only a
                        // list with at least one limit is returned.
                        if (dtos != null && dtos.Count > 0)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return dtos;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var dtos = await _client2.GetWarnLimitsForDevice(cTokenSource.Token);
                if (dtos != null && dtos.Count > 0)
                {
                    return dtos;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Only a REST exception leads to the socket; a REST null or empty reply is returned as it is.
    /// An empty socket list is reported as null.
    /// </summary>
    public async Task<List<UsbDeviceDataDto>> GetUsbDevicesToWatch()
    {
        if (!_isOffline)
        {
            List<UsbDeviceDataDto> dtos = null;
            int wasError = 0;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetUsbDevicesToWatch();
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetUsbDevicesToWatch(cTokenSource.Token);
                        if (dtos != null && dtos.Count > 0)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return dtos;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var dtos = await _client2.GetUsbDevicesToWatch(cTokenSource.Token);
                if (dtos != null && dtos.Count > 0)
                {
                    return dtos;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Online, a null REST reply counts as failure too: _selfCount is set to 15000 and null is
    /// returned without trying the socket.
    /// </summary>
    public async Task<EventLogDataDto> InsertAvailableEventlog(EventLogDataDto data)
    {
        if (!_isOffline)
        {
            EventLogDataDto dataDto = null;
            int wasError = 0;
            try
            {
                dataDto = await GlobalData.hardwareRestClient.InsertAvailableEventlog(data);
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                // After a REST failure the socket is tried only when IsInit is true, using the
                // timed source created just above it.
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        // The socket reply is returned as it is, even when null. Only an exception
                        // resets the flags.
                        dataDto = await _client2.InsertAvailableEventlog(data, cTokenSource.Token);
                        return dataDto;
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    // If REST failed while the socket is not ready, null is returned without
                    // trying the socket.
                    _selfCount = 15000;
                    return null;
                }
            }
            else
            {
                if (dataDto != null)
                {
                    return dataDto;
                }
                else
                {
                    _selfCount = 15000;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                // This socket call receives _token, the constructor's token, instead of the source
                // created just above, so the 70-second limit does not apply here.
                return await _client2.InsertAvailableEventlog(data, _token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            return null;
        }
    }

    /// <summary>
    /// Batch version of InsertAvailableEventlog with a bool result. A false REST reply is returned
    /// as it is, and only a REST exception leads to the socket.
    /// </summary>
    public async Task<bool> InsertAvailableEventlogs(IEnumerable<EventLogDataDto> data)
    {
        if (!_isOffline)
        {
            bool dataDto = false;
            int wasError = 0;
            try
            {
                dataDto = await GlobalData.hardwareRestClient.InsertAvailableEventlogs(data);
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dataDto = await _client2.InsertAvailableEventlogs(data, cTokenSource.Token);
                        return dataDto;
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return false;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return false;
                }
            }
            else
            {
                return dataDto;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                // As in the single-item version, the offline socket call is bound by _token rather
                // than the timed source.
                return await _client2.InsertAvailableEventlogs(data, _token);
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return false;
            }
        }
        else
        {
            _selfCount = 15000;
            return false;
        }
    }

    /// <summary>
    /// REST is asked for GlobalData.DeviceId. Only a REST exception leads to the socket, and an
    /// empty socket list is reported as null.
    /// </summary>
    public async Task<List<ServiceDto>> GetServiceToWatch()
    {
        if (!_isOffline)
        {
            List<ServiceDto> dtos = null;
            int wasError = 0;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetServiceToWatch(GlobalData.DeviceId);
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetServiceToWatch(cTokenSource.Token);
                        if (dtos != null && dtos.Count > 0)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return dtos;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var data = await _client2.GetServiceToWatch(cTokenSource.Token);
                if (data != null && data.Count > 0)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// A result comes only from REST. After a REST exception with IsInit true, the method waits one
    /// second (1000 ms) and then returns null. Offline, null comes back at once.
    /// </summary>
    public async Task<DevicePowerStateWatcherDto> GetPowerStateWatcher()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetPowerStateWatcher();
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        await Task.Delay(1000);
                        return null;
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }


        return null;
    }

    /// <summary>
    /// Direct REST call with no offline check and no try. Exceptions reach the caller.
    /// </summary>
    public async Task<AvailableEmergencyPlanTriggerDto> GetAvailableEmergencyPlanTrigger()
    {
        return await GlobalData.hardwareRestClient.GetAvailableEmergencyPlanTrigger();
    }

    /// <summary>
    /// Direct REST call with no offline check and no try. Exceptions reach the caller.
    /// </summary>
    public async Task<SpdEmergencyPlanTriggerDto> GetEmergencyPlanTrigger()
    {
        return await GlobalData.hardwareRestClient.GetEmergencyPlanTrigger();
    }
    /// <summary>
    /// Direct REST call with the given url, with no offline check and no try. Exceptions reach the
    /// caller.
    /// </summary>
    internal async Task AddDeviceEventExern(TaskEventCreationModel creationModel, string url)
    {
        await GlobalData.welretixRestClient.AddDeviceExern(creationModel, url);
    }

    /// <summary>
    /// Takes the request as one object. Unlike methods that fall back only on exceptions, a null
    /// REST reply, including one from a swallowed exception, also leads to the socket when IsInit
    /// is true. With no ready socket, Init starts in the background and null is returned.
    /// </summary>
    public async Task<RemoteRoom> GetRoomForBasicDevice(welreTix.netcore.Data.RemoteObjects.GetRoomForBasicDevice room)
    {
        if (!_isOffline)
        {
            RemoteRoom dtos = null;
            try
            {
                dtos = await GlobalData.remoteRestClient.GetRoomForBasicDevice(room.DeviceId, room.TicketId, room.IsReboot, room.Session);
            }
            catch
            {
            }
            if (dtos != null)
            {
                return dtos;
            }
            else
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetRoomForBasicDevice(room, cTokenSource.Token);
                        if (dtos != null)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        // A throwing socket call sets _selfCount to 15000 and clears IsInit. A
                        // null socket reply just returns null and leaves the flags alone.
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _ = Task.Factory.StartNew(async () =>
                     {
                         await Init();
                     });
                    return default;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var res = await _client2.GetRoomForBasicDevice(room, cTokenSource.Token);
                if (res != null)
                {
                    return res;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _ = Task.Factory.StartNew(async () =>
              {
                  await Init();
              });
            return default;
        }
    }

    /// <summary>
    /// When a url is given, GetRoomTo is used instead of GetRoom. An exception from either is
    /// swallowed and treated as a null reply.
    /// </summary>
    public async Task<RemoteRoom> GetRoom(welreTix.netcore.Data.RemoteObjects.GetRoom room, string? url = null)
    {
        if (!_isOffline)
        {
            RemoteRoom dtos = null;
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    dtos = await GlobalData.remoteRestClient.GetRoomTo(room.DeviceId, room.TicketId, url, room.IsReboot, room.Session);
                }
                else
                {
                    dtos = await GlobalData.remoteRestClient.GetRoom(room.DeviceId, room.TicketId, room.IsReboot, room.Session);
                }
            }
            catch
            {
            }
            // A null here may come from a swallowed exception or from the server itself. Either
            // way it leads to the socket fallback when IsInit is true. The socket request carries
            // the room object, not the url.
            if (dtos != null)
            {
                return dtos;
            }
            else
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetRoom(room, cTokenSource.Token);
                        if (dtos != null)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _ = Task.Factory.StartNew(async () =>
                    {
                        await Init();
                    });
                    return default;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var res = await _client2.GetRoom(room, cTokenSource.Token);
                if (res != null)
                {
                    return res;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // Offline socket failure resets IsInit and _selfCount; a null reply returns null
                // with the flags untouched.
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _ = Task.Factory.StartNew(async () =>
              {
                  await Init();
              });
            return default;
        }
    }

    /// <summary>
    /// A null REST reply, or a swallowed exception, leads to the socket when IsInit is true. If the
    /// socket is not ready, IsInit is cleared and _selfCount set instead, with no reconnect.
    /// </summary>
    public async Task<List<DeviceDto>> GetMatchingDevices(DeviceDto device)
    {
        if (!_isOffline)
        {
            List<DeviceDto> dtos = null;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetMatchingDevices(device);
            }
            catch
            {
            }
            if (dtos != null)
            {
                return dtos;
            }
            else
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetMatchingDevices(device, cTokenSource.Token);
                        if (dtos != null)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    IsInit = false;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var res = await _client2.GetMatchingDevices(device, cTokenSource.Token);
                if (res != null)
                {
                    return res;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// REST only. A swallowed exception leaves dtos null, so the caller gets null both offline and
    /// on failure.
    /// </summary>
    public async Task<List<BSIQueElementDto>> GetBsiQueElementsByCategory(BsiDeviceConfiguration bsiConfig)
    {
        if (!_isOffline)
        {
            List<BSIQueElementDto> dtos = null;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetBsiQueElementsByCategory(bsiConfig);
            }
            catch
            {
            }
            return dtos;
        }
        return null;
    }

    /// <summary>
    /// REST only. A swallowed exception leaves dto null.
    /// </summary>
    public async Task<CustomerThirdpartyLicenseDto> GetCustomerThirdpartyLicense(CustomerThirdpartyLicenseType thirdpartyLicensetype)
    {
        if (!_isOffline)
        {
            CustomerThirdpartyLicenseDto dto = null;
            try
            {
                dto = await GlobalData.hardwareRestClient.GetCustomerThirdpartyLicense(thirdpartyLicensetype);
            }
            catch
            {
            }
            return dto;
        }
        return null;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    public async Task<SpdEmergencyPlanTriggerDto> InsertOrUpdateEmergencyPlanTriggerByDevice(SpdEmergencyPlanTriggerDto planDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateEmergencyPlanTriggerByDevice(planDto);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> SetBsiDeviceStatus(BsiDeviceStatus bsiStatus)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SetBsiDeviceStatus(bsiStatus);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> InsertOrUpdateProcessMonitoring(ProcessMonitoringDto pmData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateProcessMonitoring(pmData);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    public async Task<ProcessMonitoringDto> GetProcessMonitoring()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetProcessMonitoringData();
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    public async Task<ChocoDeviceAutoUdpateInfoDto> GetChocoDeviceAutoUpdateInfo()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetChocoDeviceAutoUpdateInfo();
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> UpdateIsBaremetalRollout(bool isBaremetal)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateIsBaremetalRollout(isBaremetal);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Only a REST exception leads to the socket; a REST reply is returned as it is. An empty
    /// socket list is reported as null.
    /// </summary>
    public async Task<List<EventLogDataDto>> GetEventlogDataForDevice()
    {
        if (!_isOffline)
        {
            List<EventLogDataDto> dtos = null;
            int wasError = 0;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetEventlogDataForDevice();
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetEventlogDataForDevice(cTokenSource.Token);
                        if (dtos != null && dtos.Count > 0)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return dtos;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var dtos = await _client2.GetEventlogDataForDevice(cTokenSource.Token);
                if (dtos != null && dtos.Count > 0)
                {
                    return dtos;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Calls REST regardless of _isOffline. An exception is swallowed and gives null. The
    /// one-millisecond delay adds a pause before returning but does not change the result.
    /// </summary>
    public async Task<DeploymentMappingDto> GetLastDeploymentMapping()
    {
        DeploymentMappingDto dto = null;
        try
        {
            dto = await GlobalData.hardwareRestClient.GetLastDeploymentMapping();
        }
        catch
        {
        }
        await Task.Delay(1);
        return dto;
    }
    /// <summary>
    /// Calls REST regardless of _isOffline. An exception leaves the result false, and the short
    /// delay does not change it.
    /// </summary>
    public async Task<bool> UpdateBsiDeviceConfiguration(BsiDeviceConfiguration config)
    {
        bool dto = false;
        try
        {
            dto = await GlobalData.hardwareRestClient.UpdateBsiDeviceConfiguration(config);
        }
        catch
        {
        }
        await Task.Delay(1);
        return dto;
    }

    /// <summary>
    /// REST is asked for GlobalData.DeviceId. Only a REST exception leads to the socket, and an
    /// empty socket list is reported as null.
    /// </summary>
    public async Task<List<DeploymentMappingDto>> GetDeploymentMappings()
    {
        if (!_isOffline)
        {
            List<DeploymentMappingDto> dtos = null;
            int wasError = 0;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetDeploymentMappings(GlobalData.DeviceId);
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        dtos = await _client2.GetDeploymentMappings(cTokenSource.Token);
                        if (dtos != null && dtos.Count > 0)
                        {
                            return dtos;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return dtos;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var dtos = await _client2.GetDeploymentMappings(cTokenSource.Token);
                if (dtos != null && dtos.Count > 0)
                {
                    return dtos;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Fetches events since lastlookup. Outside test mode, the route follows _isOffline; test mode
    /// always uses REST with its own time window.
    /// </summary>
    public async Task<List<TaskEventDto>> GetDeviceEvents(DateTimeOffset lastlookup)
    {
        List<TaskEventDto> dtos = null;
        if (!GlobalData.IsGALRINORTest)
        {
            if (!_isOffline)
            {
                int wasError = 0;

                try
                {
                    dtos = await GlobalData.welretixRestClient.GetDeviceEvents(lastlookup);
                }
                catch
                {
                    wasError = 1;
                }
                // A REST failure does not query the socket. If the socket was not ready, the
                // reconnect is awaited right here with the tag port. The method then returns dtos,
                // which is still null after the exception.
                if (wasError == 1)
                {
                    if (IsInit == false)
                    {
                        IsInit = await _client2.Init(_port, "port");
                    }
                }
                return dtos;
            }
            else if (IsInit)
            {
                CancellationTokenSource cTokenSource = new CancellationTokenSource();
                cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                try
                {
                    dtos = await _client2.GetDeviceEvents(cTokenSource.Token);
                    if (dtos != null && dtos.Count > 0)
                    {
                        return dtos;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    // A throwing socket call sets _selfCount to 15000 and starts Init in the
                    // background, but leaves IsInit as it is.
                    _selfCount = 15000;
                    _ = Task.Factory.StartNew(async () =>
                    {
                        await Init();
                    });
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        else
        {
            try
            {
                // Test mode ignores lastlookup and looks back GlobalData.EventTaskDelay seconds
                // from now. With a delay of 30, events from the last 30 seconds are requested.
                return await GlobalData.welretixRestClient.GetDeviceEvents(DateTimeOffset.Now.AddSeconds(-GlobalData.EventTaskDelay));
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Only a REST exception leads to the socket, and a REST null reply is returned as it is. A
    /// throwing socket call sets _selfCount and starts Init in the background. With no ready
    /// socket, only _selfCount is set.
    /// </summary>
    public async Task<AssigmentModel> GetAssignmentModel(string deviceSerial)
    {
        if (!_isOffline)
        {
            AssigmentModel model = null;
            int wasError = 0;
            try
            {

                model = await GlobalData.hardwareRestClient.GetAssignmentModel(deviceSerial);
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        model = await _client2.GetAssignmentModel(deviceSerial, cTokenSource.Token);
                        if (model != null)
                        {
                            return model;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return null;
                }
            }
            else
            {
                return model;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var model = await _client2.GetAssignmentModel(deviceSerial, cTokenSource.Token);
                if (model != null)
                {
                    return model;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            return null;
        }
    }

    /// <summary>
    /// REST is asked for GlobalData.DeviceId. The two socket routes differ on failure: online, a
    /// throwing socket call starts Init in the background; offline, it clears IsInit. A null socket
    /// reply returns null without touching the flags.
    /// </summary>
    public async Task<List<AdapterDto>> GetAdapters()
    {
        if (!_isOffline)
        {
            List<AdapterDto> adapters = null;
            int wasError = 0;
            try
            {
                adapters = await GlobalData.hardwareRestClient.GetAdapters(GlobalData.DeviceId);
            }
            catch
            {
                wasError = 1;
            }

            if (wasError == 1)
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        adapters = await _client2.GetAdapters(cTokenSource.Token);
                        if (adapters != null)
                        {
                            return adapters;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return null;
                }
            }
            else
            {
                return adapters;
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var adapters = await _client2.GetAdapters(cTokenSource.Token);
                if (adapters != null)
                {
                    return adapters;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                _selfCount = 15000;
                IsInit = false;
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            return null;
        }
    }

    /// <summary>
    /// Looks up a background session for taskId on this device. A REST null reply, including one
    /// from a swallowed exception, leads to the socket when IsInit is true.
    /// </summary>
    public async Task<UserResponseData> CheckSessionBackGround(Guid taskId)
    {
        if (!_isOffline)
        {
            UserResponseData responseData = null;
            try
            {
                responseData = await GlobalData.remoteRestClient.CheckSessionBackGround(GlobalData.DeviceId, taskId);
            }
            catch
            {
            }
            if (responseData != null)
            {
                return responseData;
            }
            else
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        responseData = await _client2.CheckSessionBackGround(taskId, cTokenSource.Token);
                        // A socket reply counts only when it carries a non-empty Password. A reply
                        // without one is reported as null, like no reply at all.
                        if (responseData != null && !string.IsNullOrEmpty(responseData.Password))
                        {
                            return responseData;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        _selfCount = 15000;
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                var responseData = await _client2.CheckSessionBackGround(taskId, cTokenSource.Token);
                if (responseData != null && !string.IsNullOrEmpty(responseData.Password))
                {
                    return responseData;
                }
                else
                {
                    // Offline, a null socket reply starts Init in the background. A reply that
                    // lacks only the password returns null without a reconnect, and an exception
                    // returns null with the flags untouched.
                    if (responseData == null)
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        else
        {
            _selfCount = 15000;
            return null;
        }
    }

    /// <summary>
    /// Changes a ticket's state. Online, a REST exception falls through to the socket attempt
    /// below. ct reaches only REST, and test mode calls REST without it.
    /// </summary>
    public async Task<bool> ChangeTicketState(ChanceDeviceTicketStateModel changeState, CancellationToken ct = default)
    {
        if (!GlobalData.IsGALRINORTest)
        {
            if (!_isOffline)
            {
                try
                {
                    return await GlobalData.welretixRestClient.ChangeTicketState(changeState, ct);
                }
                catch
                {
                }
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.ChangeTicketState(changeState, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    // REST failed and the socket is not ready: _selfCount becomes 15000 and false
                    // is returned without a reconnect.
                    _selfCount = 15000;
                    return false;
                }
            }
            else if (IsInit)
            {
                CancellationTokenSource cTokenSource = new CancellationTokenSource();
                cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                try
                {
                    return await _client2.ChangeTicketState(changeState, cTokenSource.Token);
                }
                catch
                {
                    // Offline, a throwing socket call clears IsInit rather than starting a
                    // reconnect.
                    IsInit = false;
                    return false;
                }
            }
            else
            {
                _selfCount = 15000;
                return false;
            }
        }
        else
        {
            try
            {
                return await GlobalData.welretixRestClient.ChangeTicketState(changeState);
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// result is a bool?. A null value, from a swallowed exception or a null reply, sends the
    /// request to the socket when IsInit is true. Otherwise the REST value is returned, false
    /// included.
    /// </summary>
    public async Task<bool> BlockIdiom(Guid idiomId, Guid deviceId, bool newState)
    {
        if (!_isOffline)
        {
            bool? result = null;
            try
            {
                result = await GlobalData.remoteRestClient.BlockIdiom(idiomId, deviceId, newState);
            }
            catch
            {
            }
            if (result != null)
            {
                return result.Value;
            }
            else
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.BlockIdiom(idiomId, deviceId, newState, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.BlockIdiom(idiomId, deviceId, newState, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        else
        {
            _selfCount = 15000;
            return false;
        }
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    public async Task<bool> InsertDeviceSofwareData(List<SoftwareDataDto> softwareData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertDeviceSoftwareData(softwareData);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Standard ladder. A throwing socket call starts Init in the background. With no ready socket,
    /// _selfCount becomes 15000 and false is returned.
    /// </summary>
    public async Task<bool> AddNewAdapters(List<AdapterDto> adapters)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.AddNewAdapters(adapters);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.AddNewAdapters(adapters, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.AddNewAdapters(adapters, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        else
        {
            _selfCount = 15000;
            return false;
        }
    }

    /// <summary>
    /// Like AddNewAdapters, except that offline with no ready socket it also starts Init in the
    /// background before returning false.
    /// </summary>
    public async Task<bool> AddNewAdaptersReports(List<AdapterReportDto> reports)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.AddNewAdaptersReports(reports);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
                    try
                    {
                        return await _client2.AddNewAdaptersReports(reports, cTokenSource.Token);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    _selfCount = 15000;
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 10));
            try
            {
                return await _client2.AddNewAdaptersReports(reports, cTokenSource.Token);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        else
        {
            _ = Task.Factory.StartNew(async () =>
            {
                await Init();
            });
            _selfCount = 15000;
            return false;
        }
    }

    /// <summary>
    /// Fetches a file's bytes. The REST call has no try, so its exceptions reach the caller; only a
    /// null buffer leads to the socket. The socket transfer gets TimeSpan(0, 3, 0), 180 seconds,
    /// and receives the source itself. A throwing transfer clears IsInit.
    /// </summary>
    internal async Task<byte[]> GetFile(welreTix.netcore.Data.RemoteObjects.BackGroundModels.FileDto file)
    {
        if (!_isOffline)
        {
            byte[] buffer = await GlobalData.remoteRestClient.GetFile(file);
            if (buffer != null)
            {
                return buffer;
            }
            else
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 3, 00));
                    try
                    {
                        return await _client2.GetFile(file, cTokenSource);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 3, 00));
            try
            {
                return await _client2.GetFile(file, cTokenSource);
            }
            catch
            {
                IsInit = false;
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Standard ladder with a shorter socket limit: TimeSpan(0, 1, 0) is 60 seconds. The socket
    /// call receives the source itself, and a throwing socket call starts Init in the background.
    /// </summary>
    internal async Task<bool> UpdateFileWatchData(FileWatchDto renamedFile)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateFileWatchData(renamedFile);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                    try
                    {
                        return await _client2.UpdateFileWatchData(renamedFile, cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 00));
            try
            {
                return await _client2.UpdateFileWatchData(renamedFile, cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// deviceId reaches only REST. The socket call receives the 60-second source, and a failure
    /// starts Init in the background and returns null.
    /// </summary>
    public async Task<List<FileWatchDto>> GetFileWatchData(Guid deviceId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetFileWatchData(deviceId);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                    try
                    {
                        return await _client2.GetFileWatchData(cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
            try
            {
                return await _client2.GetFileWatchData(cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// REST only. Offline or after a swallowed exception the result is null.
    /// </summary>
    public async Task<List<VirtualMachineDevice>> GetDeviceVirtualMachineControllerInfo()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetDeviceVmControllerInfo();
            }
            catch { }
        }
        return null;
    }
    /// <summary>
    /// REST only. Offline or after a swallowed exception the result is null.
    /// </summary>
    public async Task<DeviceManagerDataDto> GetDeviceManagerInfo()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetDeviceManagerInfo();
            }
            catch { }
        }
        return null;
    }
    /// <summary>
    /// Standard ladder with a 60-second socket limit. A throwing socket call starts Init in the
    /// background and returns null.
    /// </summary>
    internal async Task<UsbWatcherSettingsDeviceDto> GetUsbWatchSettings()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetUsbWatchSettings();
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                    try
                    {
                        return await _client2.GetUsbWatchSettings(cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
            try
            {
                return await _client2.GetUsbWatchSettings(cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return null;
            }
        }
        return null;
    }
    internal async Task<bool> InsertNetworkInventoryData(NetworkInventoryDto oneInventory)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertNetworkInventoryData(oneInventory);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                    // Before the socket fallback, the inventory is stamped with this device's ids.
                    // Null customer and mandant ids become Guid.Empty, and InsertDate is set in
                    // Unix seconds, so a time 1,000 seconds after 1970-01-01T00:00Z gives 1000.
                    // The caller's object is changed, and the offline route below sends it
                    // unstamped.
                    oneInventory.DeviceId = GlobalData.DeviceId;
                    oneInventory.ResellerId = GlobalData.ResellerId;
                    oneInventory.CustomerId = GlobalData.CustomerId == null ? Guid.Empty : GlobalData.CustomerId.Value;
                    oneInventory.MandantId = GlobalData.MandantId == null ? Guid.Empty : GlobalData.MandantId.Value;
                    oneInventory.GroupId = GlobalData.GroupId;
                    oneInventory.InsertDate = DateTimeOffset.Now.ToUnixTimeSeconds();
                    try
                    {
                        return await _client2.InsertNetworkInventoryData(oneInventory, cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 00));
            try
            {

                return await _client2.InsertNetworkInventoryData(oneInventory, cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Online, the REST reply is returned and an exception gives false. Offline with IsInit, the
    /// socket call has no timeout and no try, so its exceptions reach the caller.
    /// </summary>
    internal async Task<bool> ActivateRandomUser(Guid userId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.ActivateRandomUser(userId);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            if (IsInit)
            {
                return await _client2.ActivateRandomUser(userId);
            }
        }

        return false;
    }

    internal async Task<bool> InsertOrUpdateDeviceVirtualControllerInfo(InsertOrUpdateDeviceVirtualControllerInfoDto vmInfoDto)
    {
        // Online, the REST reply is returned and an exception gives false.
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateDeviceVirtualMachineControllerInfo(vmInfoDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            if (IsInit)
            {
                return true;
            }
        }
        return false;
    }

    internal async Task<bool> InsertOrUpdateDeviceManagerInfo(DeviceManagerDataDto deviceManagerDto)
    {
        // Online, the REST reply is returned and an exception gives false.
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateDeviceManagerInfo(deviceManagerDto);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            if (IsInit)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is null.
    /// </summary>
    internal async Task<DeviceRaidControllerDto> InsertOrUpdateDeviceRaidController(DeviceRaidControllerDto rcDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.InsertOrUpdateDeviceRaidController(rcDto);
            }
            catch
            {
                return null;
            }
        }

        return null;
    }
    internal async Task<bool> UpdateWindowsUser(NewPasswordDto pwDto)
    {
        // Online, REST updates the password and an exception gives false.
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateRandomUserPassword(pwDto);
            }
            catch { return false; }
        }
        else
        {
            if (IsInit)
            {
                return true;
            }
        }
        return false;
    }




    /// <summary>
    /// Online, the REST reply is returned and an exception gives false. Offline with IsInit, the
    /// socket call has no timeout and no try, so its exceptions reach the caller.
    /// </summary>
    internal async Task<bool> RemoveRandomUser(Guid userId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.RemoveRandomUser(userId);
            }
            catch
            {
                return false;
            }
        }
        else
        {
            if (IsInit)
            {
                return await _client2.RemoveRandomUser(userId);
            }
        }
        return false;
    }
    /// <summary>
    /// The fallback, after a REST exception or when offline, is SendTDTalert on the socket. It has
    /// no timeout and no try, so socket exceptions reach the caller. Without IsInit the result is
    /// null.
    /// </summary>
    internal async Task<SpdEmergencyPlanDto> SendSPDalert()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendSPDalert();
            }
            catch
            {
                if (IsInit)
                {
                    return await _client2.SendTDTalert();
                }
                return null;
            }
        }
        else
        {
            if (IsInit)
            {
                return await _client2.SendTDTalert();
            }
        }
        return null;
    }

    /// <summary>
    /// REST only. Offline or after an exception the result is false.
    /// </summary>
    internal async Task<bool> UpdateDeviceSecurityInfoJson(string json)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateDeviceSecurityInfoJson(json);
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same socket fallback as SendSPDalert. If REST fails or the mediator is offline,
    /// both phases send the same SendTDTalert request.
    /// </summary>
    internal async Task<SpdEmergencyPlanDto> SendSPDalertSecondPhase()
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendSPDalertSecondPhase();
            }
            catch
            {
                if (IsInit)
                {
                    return await _client2.SendTDTalert();
                }
                return null;
            }
        }
        else
        {
            if (IsInit)
            {
                return await _client2.SendTDTalert();
            }
        }
        return null;
    }
    /// <summary>
    /// Unlike the one-argument overload, a REST null reply is returned as it is, and only an
    /// exception leads to the socket. The socket reply is not checked for a password. The socket
    /// limit is 60 seconds, and a failure starts Init in the background.
    /// </summary>
    internal async Task<UserResponseData> CheckSessionBackGround(Guid deviceId, Guid refTaskId)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.remoteRestClient.CheckSessionBackGround(deviceId, refTaskId);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                    try
                    {
                        return await _client2.CheckSessionBackGround(deviceId, refTaskId, cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 0));
            try
            {
                return await _client2.CheckSessionBackGround(deviceId, refTaskId, cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends a heartbeat with a 60-second socket limit. Each path that fails without a usable
    /// socket starts Init in the background, so repeated heartbeats keep retrying the connection.
    /// </summary>
    public async Task<bool> SendHeartBeat(HeadHeartBeatData headHeartBeatData)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendHeartBeat(headHeartBeatData);
            }
            catch
            {
                if (IsInit)
                {
                    CancellationTokenSource cTokenSource = new CancellationTokenSource();
                    cTokenSource.CancelAfter(new TimeSpan(0, 1, 00));
                    try
                    {
                        return await _client2.SendHeartBeat(headHeartBeatData, cTokenSource);
                    }
                    catch
                    {
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await Init();
                        });
                        return false;
                    }
                }
                else
                {
                    _ = Task.Factory.StartNew(async () =>
                    {
                        await Init();
                    });
                    return false;
                }
            }
        }
        else if (IsInit)
        {
            CancellationTokenSource cTokenSource = new CancellationTokenSource();
            cTokenSource.CancelAfter(new TimeSpan(0, 1, 00));
            try
            {
                return await _client2.SendHeartBeat(headHeartBeatData, cTokenSource);
            }
            catch
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    await Init();
                });
                return false;
            }
        }
        else
        {
            _ = Task.Factory.StartNew(async () =>
            {
                await Init();
            });
            return false;
        }
    }

    /// <summary>
    /// Reconnects only when _client2.PrepareToInit is false; otherwise it returns false and leaves
    /// IsInit as it is. Background callers discard the returned task, so they see the outcome only
    /// through IsInit.
    /// </summary>
    public async Task<bool> Init()
    {
        if (!_client2.PrepareToInit)
        {
            // The tag init goes with the port; the disconnect handler passes an empty tag and
            // GetDeviceEvents passes port.
            bool res = await _client2.Init(_port, "init");
            if (res)
            {
                // After a successful connect, the method waits 10 s (10000 ms) before setting
                // IsInit. Socket fallbacks stay off during that window.
                await Task.Delay(10000);
                IsInit = true;
            }
            else
            {
                IsInit = false;
            }
            // PrepareToInit is reset after either outcome, so the next Init call is not blocked by
            // this one.
            _client2.PrepareToInit = false;
            return IsInit;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// REST only. ct reaches the REST client, and offline or a swallowed exception gives null.
    /// </summary>
    public async Task<AgentVersionState> GetAgentProduktVersion(AgentPackageType agentPackageType, CancellationToken ct = default)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetAgentProduktVersion(agentPackageType, ct);
            }
            catch
            {
            }
        }
        return null;
    }

    /// <summary>
    /// REST only. ct reaches the REST client, and offline or a swallowed exception gives null.
    /// </summary>
    public async Task<welreTix.netcore.Controller.RustDeskController.Models.RustDeskServerConfig> GetRustDeskConfigByDeviceId(CancellationToken ct = default)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetRustDeskConfigByDeviceId(ct);
            }
            catch
            {
            }
        }
        return null;
    }

    /// <summary>
    /// REST only. Offline or a swallowed exception gives false.
    /// </summary>
    public async Task<bool> UpdateBasicDeviceData(UpDateBasicDeviceDto upDateBasicDeviceDto)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.UpdateBasicDeviceData(upDateBasicDeviceDto);
            }
            catch
            { }
        }
        return false;
    }

    /// <summary>
    /// REST only, sending the whole heartbeat list in one call. Offline or a swallowed exception
    /// gives false.
    /// </summary>
    public async Task<bool> SetHeartbeatDataByBasicDevices(List<NewPowerReport> heartbeat)
    {
        if (!_isOffline)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SetHeartbeatDataByBasicDevices(heartbeat);
            }
            catch
            {
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the path ServiceFolder, separator, ip.rp, using a backslash on Windows and a slash
    /// elsewhere. With ServiceFolder /opt/svc on a non-Windows system this gives /opt/svc/ip.rp. It
    /// returns the model read by GatewayModel.GetData, or null when the file does not exist.
    /// </summary>
    private welreTix.netcore.Data.RemoteObjects.GatewayModel GetIpAddress()
    {
        string cf = GlobalData.ServiceFolder + (GlobalData.CurrentOS == GlobalData.OS.Windows ? @"\" : "/") + "ip.rp";
        if (File.Exists(cf))
        {
            welreTix.netcore.Data.RemoteObjects.GatewayModel res = welreTix.netcore.Data.RemoteObjects.GatewayModel.GetData(cf);
            return res;
        }
        return null;
    }
}
