/*
 * Runs a background loop that, once the device has an id, keeps an action-button input source
 * connected. Start launches RunAsync on the thread pool with a new cancellation source, Stop
 * cancels it, and Restart chains the two with a wait in between. RunAsync asks the server whether
 * emergency settings exist. If they do, it keeps the Bluetooth button connection alive. If not, it
 * builds an index-to-button map from the server's filtered button list and stores it in
 * GlobalData; when the map is non-empty it uses the keypad if that is fully connected, or else
 * keeps Bluetooth alive.
 */
using welreTix.agent_WorkerService.BackgroudServices.Helpers;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace welreTix.agent_WorkerService.BackgroudServices;

/// <summary>
/// Implements IActionButtonHelper; _workerTask tracks the current RunAsync run so Start can refuse
/// to launch a second one.
/// </summary>
public class ActionButtonHelper : IActionButtonHelper
{
    /// <summary>
    /// Bluetooth source, used for emergency settings and as the fallback when the keypad is not
    /// fully connected.
    /// </summary>
    IBluetoothButtonConnection bluetoothButtonConnection;
    /// <summary>
    /// Local keypad source, used only when emergency settings are absent, relevant buttons exist
    /// and the keypad reports itself fully connected.
    /// </summary>
    IKeypadConnection keypadConnection;
    private readonly ILogger<ActionButtonHelper> _logger;
    /// <summary>
    /// Replaced on each Start; Stop cancels the current one, and RunAsync notices this only between
    /// its delays.
    /// </summary>
    private CancellationTokenSource _cts;
    private Task _workerTask;

    public ActionButtonHelper(ILogger<ActionButtonHelper> logger
        , IBluetoothButtonConnection _bluetoothButtonConnection
        , IKeypadConnection _keypadConnection
        )
    {
        _logger = logger;
        try
        {
            bluetoothButtonConnection = _bluetoothButtonConnection;
            keypadConnection = _keypadConnection;
        }
        catch (System.Exception ex)
        {
            _logger.LogError("ActionButtonWorker CTOR : " + ex.Message);
            throw;
        }
    }

    public void Start()
    {
        // An unfinished worker makes Start a no-op, so repeated calls do not create parallel
        // loops.
        if (_workerTask != null && !_workerTask.IsCompleted)
            return;
        _cts = new CancellationTokenSource();
        _workerTask = Task.Run(() => RunAsync(_cts.Token));
        _logger.LogInformation("ActionButtonWorker gestartet.");
    }

    public void Stop()
    {
        // Only requests cancellation and returns at once; the loop ends at its next check, up to
        // 30 seconds later while waiting for a device id or 10 seconds later in a connection loop.
        _cts?.Cancel();
        _logger.LogInformation("ActionButtonWorker gestoppt.");
    }

    public async void Restart()
    {
        _logger.LogInformation("ActionButtonWorker wird neu gestartet...");
        Stop();
        // Optional: kurz warten, damit der Task wirklich endet
        await Task.Delay(15000);
        // Task.WhenAny on a single task completes when that task finishes, faulted or not, without
        // rethrowing, so Start then sees a completed task and launches a new loop.
        if (_workerTask != null)
            await Task.WhenAny(_workerTask);
        Start();
    }

    private async Task RunAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("welreTix.Agent ActionButtons started");

        do
        {
            // Nothing proceeds until GlobalData.DeviceId is set; it is polled every 30 seconds,
            // and cancellation is checked only after each wait.
            if (GlobalData.DeviceId != Guid.Empty)
                break;

            await Task.Delay(30000);
            if (stoppingToken.IsCancellationRequested)
                return;

            _logger.LogInformation("welreTix.Agent ActionButtons No Device ID");
        }
        while (true);

        await Task.Delay(900);
        _logger.LogInformation("welreTix.Agent ActionButtons started - delayed");



        // The server's answer picks the branch once per run, so a change to the emergency settings
        // is picked up only by a new run.
        bool bCheckDeviceEmergencySettings = await GlobalData.Connection.CheckDeviceEmergencySettings();
        if (bCheckDeviceEmergencySettings)
        {
            _logger.LogInformation("welreTix.Agent EmergencySettings found");

            do
            {
                // Start(true) is called both when the connection is down and when it is up but not
                // fully connected; a fully connected link is left alone until the next 10-second
                // check.
                if (bluetoothButtonConnection.IsDisconnected())
                {
                    await bluetoothButtonConnection.Start(true);
                }
                else if (!bluetoothButtonConnection.IsFullConnected())
                {
                    await bluetoothButtonConnection.Start(true);
                }

                await Task.Delay(10000);
            }
            while (!stoppingToken.IsCancellationRequested);

            // After cancellation, the Bluetooth controller is cleared before the method ends.
            if (bluetoothButtonConnection != null)
                bluetoothButtonConnection.ClearController();
        }
        else
        {
            _logger.LogInformation("welreTix.Agent No EmergencySettings");

            // The map is written to GlobalData even when it is empty, replacing any earlier map.
            GlobalData.RelevantEmergencyButtonIndexList = await GetRelevantDeviceActionButtonIndexer();
            if (GlobalData.RelevantEmergencyButtonIndexList != null && GlobalData.RelevantEmergencyButtonIndexList.Any())
            {
                _logger.LogInformation("welreTix.Agent RelevantDeviceActionButtons found");

                // kein bluetooth noetig, da es fuer keys eine lokale hardware implementierung gibt.
                if (keypadConnection.IsFullConnected())
                {
                    // In the keypad path the keypad is started at most once, and RunAsync then
                    // ends without a watch loop.
                    if (!keypadConnection.IsRunning())
                    {
                        await keypadConnection.Start(true);
                    }
                }
                else
                {
                    // Without a fully connected keypad, the same 10-second Bluetooth keep-alive
                    // loop as in the emergency branch runs until cancellation.
                    do
                    {
                        if (bluetoothButtonConnection.IsDisconnected())
                        {
                            _logger.LogInformation("welreTix.Agent Bluetooth DISCONNECTED - start");
                            await bluetoothButtonConnection.Start(true);
                        }
                        else if (!bluetoothButtonConnection.IsFullConnected())
                        {
                            _logger.LogInformation("welreTix.Agent Bluetooth No Device connected - start");
                            await bluetoothButtonConnection.Start(true);
                        }

                        await Task.Delay(10000);
                    }
                    while (!stoppingToken.IsCancellationRequested);

                    if (bluetoothButtonConnection != null)
                        bluetoothButtonConnection.ClearController();
                }

            }
            else
            {
                _logger.LogInformation("welreTix.Agent No RelevantDeviceActionButtons");
            }

        }

        // Reached by every path except cancellation during the device-id wait, including the
        // keypad and no-button paths.
        _logger.LogInformation("welreTix.Agent Bluetooth stoped.");

    }


    /// <summary>
    /// Builds a map from button index to DTO. Each ButtonActionJson is parsed as
    /// DeviceNotificationActionButtonInfo, and its NotificationTypeAddition must parse as an int:
    /// "3" gives key 3, while "A" or an empty value drops the button.
    /// </summary>
    private async Task<Dictionary<int, DeviceActionButtonDto>> GetRelevantDeviceActionButtonIndexer()
    {
        var _RelevantEmergencyButtonList = await GlobalData.Connection.GetRelevantDeviceFilteredActionButtons();

        var _RelevantEmergencyButtonIndexList = new Dictionary<int, DeviceActionButtonDto>();

        foreach (var btn in _RelevantEmergencyButtonList)
        {
            DeviceNotificationActionButtonInfo deviceNotificationActionButtonInfo = null;
            try
            {
                // Malformed JSON is logged and skipped, so one bad entry does not abort the whole
                // list.
                deviceNotificationActionButtonInfo = JsonConvert.DeserializeObject<DeviceNotificationActionButtonInfo>(btn.ButtonActionJson);
            }
            catch (System.Exception ex)
            {
                _logger.LogWarning("DeviceNotificationActionButtonInfo skipped: " + ex.Message);
            }
            if (deviceNotificationActionButtonInfo != null)
            {
                _logger.LogInformation("DeviceNotificationActionButtonInfo INDEX: " + deviceNotificationActionButtonInfo.NotificationTypeAddition);
                int _DeviceNotificationActionButtonInfoIndex;
                var BoolParseResult = int.TryParse(deviceNotificationActionButtonInfo.NotificationTypeAddition, out _DeviceNotificationActionButtonInfoIndex);
                if (BoolParseResult)
                {
                    // On a repeated index the first button with that index is kept.
                    _RelevantEmergencyButtonIndexList.TryAdd(_DeviceNotificationActionButtonInfoIndex, btn);
                }
            }
        }

        return _RelevantEmergencyButtonIndexList;
    }




}
