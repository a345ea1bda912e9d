/*
 * Finds a Bluetooth LE button through BlueZ, connects to it and turns its GATT values into
 * emergency triggers and device incidents. Start lists the devices of every adapter, keeps those
 * whose alias contains "Puck.js", and tries them in order until one connects and Subscribe finds
 * both the 2A19 and the 2A18 characteristic in the 180F service. OnValue groups presses into
 * bursts that end after 800 ms without a press and acts on the press count, while OnValueBatterie
 * reports a low battery at most once per connection. Device_Disconnected and ClearController both
 * unhook the handlers and null the shared device and characteristic fields. Device_Disconnected
 * also marks the state as disconnected and sends a lost-connection incident; ClearController
 * resets both flags. Callers poll IsFullConnected and IsDisconnected to follow the connection.
 */
using Linux.Bluetooth;
using Linux.Bluetooth.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    /// <summary>
    /// Holds at most one connected button at a time in device, gatt and gattBatterie; every cleanup
    /// path sets all three back to null together.
    /// </summary>
    public class BluetoothButtonConnection_Linux : IBluetoothButtonConnection
    {

        private readonly ILogger<BluetoothButtonConnection_Linux> _logger;

        private const string BlueZPath = "org.bluez";
        /// <summary>
        /// Set when a low-battery incident has been sent and cleared only in Device_Disconnected,
        /// so each connection gets at most one battery warning; ClearController leaves it as it is.
        /// </summary>
        private bool _isDone;
        private Device device;
        /// <summary>
        /// Button characteristic (UUID prefix 00002a19), whose notifications feed OnValue; null
        /// whenever no device is subscribed.
        /// </summary>
        GattCharacteristic? gatt;
        /// <summary>
        /// Battery characteristic (UUID prefix 00002a18), wired to OnValueBatterie; null whenever
        /// no device is subscribed.
        /// </summary>
        GattCharacteristic? gattBatterie;
        string script = @"var batterychar;
function restartBLE() {
  console.log(""Stopping BLE..."");

  // Step 1: Put BLE into sleep mode, effectively disabling it
 // NRF.sleep();

  // Add a delay to ensure BLE is completely stopped before restarting
  setTimeout(function() {
    console.log(""Restarting BLE..."");

    // Step 2: Wake up BLE
  //  NRF.wake();

    // Step 3: Set services and start advertising again
    setServicesAndAdvertise();
  }, 1000); // 1 second delay
}

function setServicesAndAdvertise() {
  // Set your BLE services again
  NRF.setServices({
    0x180F: { // Example custom service (Battery Service UUID)
    0x2A19: { // Example characteristic (Battery Level Characteristic UUID)
        readable: true,
        notify: true,
        value: [0x00], // Initial value
        description: ""Battery Level"",
        onRead: function() {
        return digitalRead(BTN); // Return the current button state
      }
      },
    0x2A18:{
       value:[Puck.getBatteryPercentage()],
        // Initial value
        description: ""Battery Level1"",
        onRead: function() {
        return [Puck.getBatteryPercentage()]; // Return the current button
        
        },
        onSubscribe:function(chars)
      {
        if(chars)
        {
        console.log(""subscribed"");
        }
        else
        {
           console.log(""unsubscribed"");
        }
        batterychar=chars;
      },
      onUnsubscribe:function(){
        batteryChar=null;
      }
    },
    }
  }, { advertise: ['180F'], uart: true });
   NRF.setAdvertising({
  0x2A19 : undefined,0x2A18:undefined
});
  setInterval(function(){
     var batt=Puck.getBatteryPercentage();
    
     if(  batt>50)
     {
      
       console.log(batt);
       NRF.updateServices({
    0x180F: {
     0x2A19: {
        value: batt, // Update the value
        notify: true // Notify the central device
      }
    }
  });
     //  LED1.set();
      }
  },600);
 setWatch(function() {
  var value = digitalRead(BTN) ? [0x01] : [0x00];
   console.log(value);
  NRF.updateServices({
    0x180F: {
     0x2A19: {
        value: value, // Update the value
        notify: true // Notify the central device
      }
    }
  });
}, BTN, { edge: 'both', repeat: true, debounce: 50 });
 
  // Start advertising again
  NRF.advertise();
  console.log(""BLE services set and advertising started."");
}

// Call the restartBLE function to restart BLE and re-advertise
restartBLE();";
        /// <summary>
        /// isFullConnected becomes true only after Subscribe has succeeded; isDisconnected becomes
        /// true only in Device_Disconnected and is reset by Start and ClearController.
        /// </summary>
        internal bool isFullConnected;
        internal bool isDisconnected;
        public BluetoothButtonConnection_Linux(ILogger<BluetoothButtonConnection_Linux> logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Both flags are reset first, so an attempt that finds nothing leaves the connection
        /// reported as neither connected nor disconnected; errors are logged and never thrown to
        /// the caller.
        /// </summary>
        public async Task Start(bool test)
        {
            isDisconnected = false;
            isFullConnected = false;
            try
            {
                List<Device> possibleDevices = new List<Device>();
                foreach (Adapter adapter in await BlueZManager.GetAdaptersAsync())
                {
                    // An exception while listing one adapter's devices is swallowed, and the
                    // search goes on with the next adapter.
                    try
                    {
                        foreach (Device device in await adapter.GetDevicesAsync())
                        {

                            string? name = null;
                            try
                            {
                                string alias = await device.GetAliasAsync();
                                name = alias;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError("GetAliasAsync | ex: " + ex.Message);
                                // A device whose alias cannot be read is left out of the
                                // candidates.
                                continue;
                            }
                            // Substring match, so an alias such as "Puck.js 1a2b" qualifies.
                            if (name != null && name.Contains("Puck.js"))
                            {
                                possibleDevices.Add(device);
                            }


                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // Candidates are tried in discovery order; the first one that connects and passes
                // Subscribe wins and ends Start. A failed Subscribe has already cleared the
                // fields, so the loop moves on to the next candidate with clean state.
                foreach (Device device in possibleDevices)
                {
                    string deviceName = await device.GetAliasAsync();
                    try
                    {
                        await device.ConnectAsync();
                        if (await device.GetConnectedAsync())
                        {
                            // Subscribe reads the device field, so it must be set before the call.
                            this.device = device;
                            bool hasSubscribe = await Subscribe();
                            if (hasSubscribe)
                            {
                                isFullConnected = true;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("possibleDevices | " + deviceName + " | connect ex:" + ex.Message);
                    }
                }



            }
            catch (Exception ex)
            {
                _logger.LogError("Start | ex:" + ex.Message);
            }
        }
        internal bool is_TapGestureRecognizer_Tapped_inner = false;
        internal bool is_TapGestureRecognizer_Tapped = false;
        /// <summary>
        /// Needs device to be set. The Disconnected handler is attached before the services are
        /// scanned, and the burst counters are reset, so a press left over from an earlier
        /// connection cannot start a burst in the middle.
        /// </summary>
        public async Task<Boolean> Subscribe()
        {
            device.Disconnected += Device_Disconnected;

            tapped = 0;
            is_TapGestureRecognizer_Tapped_inner = false;
            is_TapGestureRecognizer_Tapped = false;
            foreach (var service in await device.GetServicesAsync())
            {

                var serviceUUID = await service.GetUUIDAsync();
                // UUIDs come as 128-bit strings, so the 16-bit Battery Service 0x180F is matched
                // by the prefix of its Bluetooth base-UUID form,
                // 0000180f-0000-1000-8000-00805f9b34fb.
                if (serviceUUID.StartsWith("0000180f"))
                {
                    foreach (var characteristic in await service.GetCharacteristicsAsync())
                    {
                        try
                        {
                            var cUUID = await characteristic.GetUUIDAsync();

                            if (cUUID.StartsWith("00002a19"))
                            {

                                // Only the button characteristic gets StartNotifyAsync here; the
                                // battery characteristic below only gets its Value handler
                                // attached.
                                gatt = await service.GetCharacteristicAsync(cUUID);
                                // to subscribe to a value with call backs for value, notifications or indications
                                gatt.Value += OnValue;
                                await gatt.StartNotifyAsync();
                            }
                            else if (cUUID.StartsWith("00002a18"))
                            {
                                gattBatterie = await service.GetCharacteristicAsync(cUUID);
                                // to subscribe to a value with call backs for value, notifications or indications
                                gattBatterie.Value += OnValueBatterie;

                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure on any characteristic undoes the whole subscription and
                            // returns false. The guarded removals below throw and are ignored when
                            // gatt or gattBatterie was not assigned yet.
                            Console.WriteLine("BUTTON ERROR: " + ex.ToString());
                            _logger.LogError($"BUTTON Error: {ex}");
                            isFullConnected = false;

                            device.Disconnected -= Device_Disconnected;

                            is_TapGestureRecognizer_Tapped_inner = false;
                            is_TapGestureRecognizer_Tapped = false;
                            try
                            {
                                gatt.Value -= OnValue;
                            }
                            catch (Exception t) { }
                            try
                            {
                                gattBatterie.Value -= OnValueBatterie;
                            }
                            catch (Exception t) { }
                            gatt = null;
                            gattBatterie = null;
                            device = null;
                            return false;
                        }
                    }
                }

            }



            // Both characteristics must be present. A device offering only the button or only the
            // battery counts as not connected, and its handlers are removed as on an error.
            if (gatt != null && gattBatterie != null)
                return true;
            ClearController();
            return false;
        }
        /// <summary>
        /// Number of presses in the current burst; reset when the burst is evaluated.
        /// </summary>
        internal int tapped = 0;
        /// <summary>
        /// Only a first byte of 1 counts as a press. The first press of a burst sets
        /// is_TapGestureRecognizer_Tapped and stays in the wait loop, while later presses only
        /// raise tapped, set the inner flag and return. Example: presses at 0, 500 and 1000 ms make
        /// the loop wait until 800, 1600 and 2400 ms; no press arrives in the last window, so tap
        /// is 3.
        /// </summary>
        public async Task OnValue(GattCharacteristic senderCharacteristic, GattCharacteristicValueEventArgs eventArgs)
        {
            try
            {
                if (eventArgs.Value == null || eventArgs.Value.Length == 0)
                    return;

                byte buttonState = eventArgs.Value[0]; // First byte represents push state (0 = Not Pushed, 1 = Pushed)



                if (buttonState == 1)
                {
                    //push
                    tapped++;
                    is_TapGestureRecognizer_Tapped_inner = true;
                    if (is_TapGestureRecognizer_Tapped)
                        return;
                    is_TapGestureRecognizer_Tapped = true;
                    // Each round clears the inner flag and then waits; a press during the 800 ms
                    // sets the flag again and forces another round, so the burst ends only after a
                    // full quiet window.
                    do
                    {
                        is_TapGestureRecognizer_Tapped_inner = false;
                        await Task.Delay(800);
                    } while (is_TapGestureRecognizer_Tapped_inner);
                    // Presses after this point belong to the next burst; they count from 1, as
                    // tapped is reset here before the outcome is sent.
                    int tap = tapped;
                    is_TapGestureRecognizer_Tapped = false;
                    tapped = 0;
                    // One press raises an alert and three presses send the trigger with true,
                    // which is logged as a false alert. Any other count, for example 2 or 4, sends
                    // nothing.
                    switch (tap)
                    {
                        case 1:
                            {
                                // With a non-empty index list, a single press is looked up by its
                                // count of 1. A matching entry becomes a device incident named
                                // after the action's Title, and a missing entry is only logged. A
                                // null or empty list falls back to the group-based emergency
                                // trigger.
                                if (welreTix.netcore.GlobalData.RelevantEmergencyButtonIndexList != null && welreTix.netcore.GlobalData.RelevantEmergencyButtonIndexList.Any())
                                {
                                    if (welreTix.netcore.GlobalData.RelevantEmergencyButtonIndexList.ContainsKey(tap))
                                    {
                                        var action = welreTix.netcore.GlobalData.RelevantEmergencyButtonIndexList.GetValueOrDefault(tap);
                                        var incident = new welreTix.netcore.WebAPI.CreateDeviceTicketDto
                                        {
                                            AccessState = welreTix.netcore.WebAPI.AccessType.OutOfScheduleTime,
                                            CustomerId = welreTix.netcore.GlobalData.CustomerId ?? Guid.Empty,
                                            ResellerId = welreTix.netcore.GlobalData.ResellerId,
                                            CustomerGroupId = welreTix.netcore.GlobalData.GroupId ?? Guid.Empty,
                                            Name = "ActionButton : " + action!.Title,
                                            HardwareId = welreTix.netcore.GlobalData.DeviceId,
                                            Description = "EmergencyButton " + tap,
                                            NotificationType = welreTix.netcore.Data.TicketCustomNotificationType.ActionButtonId,
                                            NotificationTypeAddition = $"{tap}",
                                            WarningType = "EmergencyButton" + tap,


                                        };
                                        var result = welreTix.netcore.GlobalData.Connection.SendDeviceIncident(incident, incident.NotificationType, incident.NotificationTypeAddition);

                                    }
                                    else
                                    {
                                        _logger.LogError("index not relevant " + tap);
                                    }


                                }
                                else
                                {
                                    // A null GroupId sends null instead of a group id string.
                                    if (welreTix.netcore.GlobalData.GroupId != null)
                                    {
                                        await welreTix.netcore.WebAPI.welretixRestClient.Instance.TriggerDeviceEmergencySettings(false, welreTix.netcore.GlobalData.GroupId.ToString());

                                    }
                                    else
                                    {
                                        await welreTix.netcore.WebAPI.welretixRestClient.Instance.TriggerDeviceEmergencySettings(false, null);
                                    }

                                    Console.WriteLine("Send Alert " + welreTix.netcore.GlobalData.GroupId);
                                }
                            }
                            break;
                        case 3: //open lock
                            {
                                // When an index list is present, three presses do nothing; the
                                // trigger with true is sent only when there is no list.
                                if (welreTix.netcore.GlobalData.RelevantEmergencyButtonIndexList != null && welreTix.netcore.GlobalData.RelevantEmergencyButtonIndexList.Any())
                                {
                                    Console.WriteLine("Send Nothing!!");

                                }
                                else
                                {
                                    if (welreTix.netcore.GlobalData.GroupId != null)
                                    {
                                        await welreTix.netcore.WebAPI.welretixRestClient.Instance.TriggerDeviceEmergencySettings(true, welreTix.netcore.GlobalData.GroupId.ToString());

                                    }
                                    else
                                    {
                                        await welreTix.netcore.WebAPI.welretixRestClient.Instance.TriggerDeviceEmergencySettings(true, null);

                                    }
                                    Console.WriteLine("Send False Alert " + welreTix.netcore.GlobalData.GroupId);
                                }

                            }
                            break;
                        default:
                            {

                                Console.WriteLine("Send Nothing!!");
                            }
                            break;

                    }
                }

                // Reached for releases and for the press that ended a burst; presses that joined a
                // running burst have already returned above.
                Console.WriteLine("Button state changed: " + (buttonState == 1 ? "Pressed" : "Released"));

            }
            catch (Exception ex)
            {
                Console.WriteLine("Button state changed ERROR: " + ex?.ToString());
                _logger.LogError("Button state changed ERROR: " + ex?.ToString());
            }
        }
        /// <summary>
        /// Reads the first byte as a battery percentage. A value below 20 sends one incident, and
        /// _isDone blocks repeats: for example, 19 sends the warning, while a later 15 on the same
        /// connection does not.
        /// </summary>
        public async Task OnValueBatterie(GattCharacteristic senderCharacteristic, GattCharacteristicValueEventArgs eventArgs)
        {
            if (eventArgs.Value == null || eventArgs.Value.Length == 0)
                return;

            byte buttonState = eventArgs.Value[0];
            if (buttonState < 20 && !_isDone)
            {
                _isDone = true;
                await welreTix.netcore.GlobalData.Connection.SendDeviceIncident(new welreTix.netcore.WebAPI.CreateDeviceTicketDto { Name = "Alarmknopf Batteriestand niedrig | " + welreTix.netcore.GlobalData.CurrentDeviceData.Name, Description = "Der Batteriestand ist unter 20%", WarningType = "ButtonBatteryWarning:" + welreTix.netcore.GlobalData.DeviceId, HardwareId = welreTix.netcore.GlobalData.DeviceId, ResellerId = welreTix.netcore.GlobalData.ResellerId, CustomerId = welreTix.netcore.GlobalData.CustomerId ?? Guid.Empty, CustomerGroupId = welreTix.netcore.GlobalData.GroupId ?? Guid.Empty },
                    welreTix.netcore.Data.TicketCustomNotificationType.NoSpecification, "");
            }
        }
        /// <summary>
        /// Clears the connection state before the incident is awaited, so callers polling the flags
        /// see the drop while the incident is still being sent. It works on the device field, not
        /// on sender.
        /// </summary>
        async Task Device_Disconnected(Device sender, BlueZEventArgs eventArgs)
        {
            _isDone = false;
            device.Disconnected -= Device_Disconnected;

            try
            {
                gatt.Value -= OnValue;
            }
            catch (Exception t) { }
            try
            {
                gattBatterie.Value -= OnValueBatterie;
            }
            catch (Exception t) { }
            isFullConnected = false;
            isDisconnected = true;
            gatt = null;
            gattBatterie = null;
            device = null;
            _logger.LogError("closed");
            await welreTix.netcore.GlobalData.Connection.SendDeviceIncident(new welreTix.netcore.WebAPI.CreateDeviceTicketDto { Name = "Alarmknopf hat die Verbindung verloren | " + welreTix.netcore.GlobalData.CurrentDeviceData.Name, Description = "Alarmknopf hat die Verbindung verloren!", WarningType = "ButtonConnectionWarning:" + welreTix.netcore.GlobalData.DeviceId, HardwareId = welreTix.netcore.GlobalData.DeviceId, ResellerId = welreTix.netcore.GlobalData.ResellerId, CustomerId = welreTix.netcore.GlobalData.CustomerId ?? Guid.Empty, CustomerGroupId = welreTix.netcore.GlobalData.GroupId ?? Guid.Empty }, welreTix.netcore.Data.TicketCustomNotificationType.NoSpecification, "");

        }
        /// <summary>
        /// Works with any of the fields already null: device is checked, and the characteristic
        /// removals are guarded. Unlike Device_Disconnected it leaves isDisconnected false, sends
        /// no incident and keeps _isDone.
        /// </summary>
        public void ClearController()
        {
            if (device != null)
                device.Disconnected -= Device_Disconnected;
            try
            {
                gatt.Value -= OnValue;
            }
            catch (Exception t) { }
            try
            {
                gattBatterie.Value -= OnValueBatterie;
            }
            catch (Exception t) { }
            isFullConnected = false;
            isDisconnected = false;
            gatt = null;
            gattBatterie = null;
            device = null;
            _logger.LogInformation("Cleared");
        }
        /// <summary>
        /// True from a disconnect event until the next Start or ClearController.
        /// </summary>
        public bool IsDisconnected()
        {
            return isDisconnected;
        }

        public bool IsFullConnected()
        {
            return isFullConnected;
        }
    }
}
