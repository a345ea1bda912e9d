/*
 * Finds a Bluetooth LE peripheral through BlueZ whose alias contains "Puck.js", connects to it,
 * and turns values from its Battery Service into alarm calls and incident tickets. Start scans
 * each adapter and hands off to DeviceFind, which waits up to 30 seconds for the DeviceFound
 * handler to set the shared device field. DeviceFind then connects, polls NotFound until service
 * 180F and characteristic 2A19 appear, and calls Subscribe. Subscribe wires OnValue to button
 * values on 2A19 and OnValueBatterie to 2A18, and Device_Disconnected undoes that wiring and
 * reports the lost link. SendCommandToPuck writes a text command over the Nordic UART service and
 * can rerun Start after a disconnect. All methods share the device, characteristic and flag fields
 * without locking.
 */
using Linux.Bluetooth.Extensions;
using Linux.Bluetooth;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using System.Text;
using Tmds.DBus;
using System.Threading.Channels;
using welreTix.netcore.Data;
using System;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    public class BluetoothButtonConnection
    {
        private readonly ILogger<object> _logger;
        /// <summary>
        /// D-Bus bus name under which BlueZ publishes its adapter and device objects.
        /// </summary>
        private const string BlueZPath = "org.bluez";
        /// <summary>
        /// Latch for the low-battery ticket. OnValueBatterie sets it after sending one ticket and
        /// Device_Disconnected clears it, so at most one low-battery ticket is sent per connection.
        /// </summary>
        bool _isDone;
        /// <summary>
        /// Counts the restarts triggered by SendCommandToPuck. Once it reaches 2, a send throws
        /// instead of restarting, and Subscribe resets it to 0.
        /// </summary>
        int started=0;
        /// <summary>
        /// The matched peripheral. The DeviceFound handler sets it, DeviceFind uses it as its exit
        /// condition, and Device_Disconnected sets it back to null.
        /// </summary>
        Device device = null;
        GattCharacteristic gatt = null;
        GattCharacteristic gattBatterie;
        internal bool isConnected;
        bool isSended;
        /// <summary>
        /// Set to true by both disconnect handlers and polled by the wait loop in
        /// SendCommandToPuck.
        /// </summary>
        internal bool isDisconnected;
        Adapter Adapter = null;
        System.Timers.Timer _pressedTimer;
        int _pressedCounter = 0;

        /// <summary>
        /// Tap-burst state for OnValue. tapped counts the presses in the current burst. The inner
        /// flag records that a press arrived during the current 800 ms wait. The outer flag marks a
        /// burst in progress, so later presses only count and then return.
        /// </summary>
        int tapped = 0;
        bool is_TapGestureRecognizer_Tapped_inner = false;
        bool is_TapGestureRecognizer_Tapped = false;
        public BluetoothButtonConnection(ILogger<object> logger)
        {

            _logger = logger;
        }
        /// <summary>
        /// Espruino script for the Puck. After a 1 s delay it declares service 180F with 2A19 and
        /// 2A18 and keeps the UART service on. It pushes [1] or [0] into 2A19 on both button edges
        /// with a 50 ms debounce, and every 600 ms it also writes the battery percentage into 2A19
        /// while that is above 50.
        /// </summary>
        string script =@"var batterychar;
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
        /// Resets the link flags and then runs discovery on each BlueZ adapter in turn, waiting up
        /// to 30 seconds per adapter in DeviceFind. With test set, errors are only logged;
        /// otherwise they propagate to the caller.
        /// </summary>
        public async Task Start(bool test)
        {
           isDisconnected = false;
            isConnected = false;
            // Removes every CRLF pair and every space character and stores the result back in the
            // field, so later calls work on the already stripped text.
            script = script.Replace("\r\n", "").Replace(" ", "");
            _logger.LogError("ready");
            // Diagnostic marker that appears only in the test-mode error log. It becomes 5 after
            // any alias read and is incremented once after each adapter's DeviceFind.
            int xe = 0;
            try
            {
                foreach(var adapter in await BlueZManager.GetAdaptersAsync())
                {
                    xe = 0;
                    // Runs for each device BlueZ reports. A device whose alias read throws is
                    // logged and skipped.
                    adapter.DeviceFound += async (sender, eventArgs) =>
                    {
                        string? x = null;
                        try
                        {
                            x = await eventArgs.Device.GetAliasAsync();
                            xe = 5;
                        }
                        catch(Exception ex)
                        {
                            _logger.LogError(ex.Message);
                            return;
                        }
                        
                        // A null alias or one without "Puck.js" is ignored. On a match, discovery
                        // stops so no further match replaces the device, and setting device
                        // releases the wait in DeviceFind.
                        if (x!=null&&x.Contains("Puck.js"))
                        {
                            _logger.LogError($"found + {x}");
                            device = eventArgs.Device;
                            await adapter.StopDiscoveryAsync();
                            adapter.Dispose();
                            Adapter = adapter;

                        }

                    };
                    // Adapter_PoweredOn starts discovery, which is what makes DeviceFound fire.
                    adapter.PoweredOn += Adapter_PoweredOn;
                    var xi = new System.Threading.CancellationTokenSource();
                    // Each adapter gets its own 30 s budget. Once device is set, DeviceFind for
                    // any later adapter stops waiting immediately.
                    xi.CancelAfter(new TimeSpan(0, 0, 30));
                    await DeviceFind(adapter, xi.Token);
                    xe = xe + 1;
                }
               


            }
            catch (Exception ex)
            {
                // SendCommandToPuck restarts with test = true, so failures during a restart are
                // logged instead of rethrown.
                if (test)
                {
                    _logger.LogError("messs" + xe + ex.Message);
                }
                else
                {
                    throw ex;

                }
                

            }
            
           
        }
        /// <summary>
        /// Starts discovery on the adapter that reported power-on and logs its name.
        /// </summary>
        async Task Adapter_PoweredOn(Adapter sender, BlueZEventArgs eventArgs)
        {

            _logger.LogError("ready ad +" + sender.Name);
            await sender.StartDiscoveryAsync();
        }
    



        /// <summary>
        /// Sends a command line to the Puck and then waits up to 30 s for a disconnect. A
        /// disconnect leads to a restart through Start, while a timeout or too many restarts leads
        /// to an exception.
        /// </summary>
        async Task SendCommandToPuck(Device device, string jsCommand)
        {
                IGattService1 service;
                GattCharacteristic characteristic;
            try
            {
                // UUID of the Nordic UART service. If the lookup throws, the failure is logged and
                // nothing is written.
                service = await device.GetServiceAsync("6e400001-b5a3-f393-e0a9-e50e24dcca9e");

            }
            catch(Exception ex)
            {
                _logger.LogError("send to puck ex:" + ex.Message);
                return;
            }
               


                // The UART write characteristic. If it is null, the method returns without writing
                // or waiting.
                characteristic = await service.GetCharacteristicAsync("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
                if (characteristic != null)
                {
                    // Hooks the flag-only disconnect handler so the wait loop below can see the
                    // link drop. Each call adds another subscription.
                    device.Disconnected += Device_DisconnectedInit;
                    isDisconnected = false;

                    // UTF-8 bytes of the command followed by a newline that ends the line. A
                    // failed write is logged and the wait still runs.
                    byte[] data = Encoding.UTF8.GetBytes(jsCommand + "\n");
                    try
                    {
                    await characteristic.WriteValueAsync(data, new Dictionary<string, object>());

                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("wr " + ex.Message);
                    }
                    var x = new System.Threading.CancellationTokenSource();
                    x.CancelAfter(new TimeSpan(0, 0, 30));
                    // Polls every 10 ms until a disconnect is seen or the 30 s token is cancelled.
                    do
                    {
                        await Task.Delay(10);
                        if (isDisconnected == true)
                        {
                        break;
                        }
                    } while (x.Token.IsCancellationRequested == false);
                    System.Console.WriteLine("ee " + x.Token.IsCancellationRequested);

                    // Example: started 0 and the link drops, so started becomes 1 and Start
                    // reruns. With started 2 any outcome throws. With started below 2 and no
                    // disconnect, the loop ended by timeout, so it throws.
                    if (isDisconnected && started < 2)
                    {
                        started++;
                        await Start(true);
                    }
                    else
                    {
                        if(started<2)
                        {
                        if (x.Token.IsCancellationRequested == true)
                        {
                            throw new Exception();
                        }
                        }
                        else
                        {
                            throw new Exception();
                        }
                        
                    }


                }
            
        }

        /// <summary>
        /// Only records the drop for the wait loop in SendCommandToPuck. Unlike
        /// Device_Disconnected, it sends no ticket and leaves the characteristics and device in
        /// place.
        /// </summary>
        private async Task Device_DisconnectedInit(Device sender, BlueZEventArgs eventArgs)
        {
            isConnected = false;
            isDisconnected = true;
        }

        /// <summary>
        /// Waits for the DeviceFound handler to set device or for the token to cancel. It then
        /// connects and repeats NotFound until both flags are true before subscribing.
        /// </summary>
        async Task DeviceFind(Adapter adapter, System.Threading.CancellationToken token)
        {
            await Task.Delay(10);
            // Leaves as soon as device is set or the 30 s token fires. If the token fired with no
            // device, only the log line below runs.
            do
            {
                if(device != null || token.IsCancellationRequested)
                {
                    break;
                }
            } while (true);
            _logger.LogError("dev is found1");


            // A failed ConnectAsync is logged and ends the method, so Subscribe is not called for
            // this attempt.
            if (device != null)
            {
                try
                {

                    await device.ConnectAsync();
                    isConnected = true;
                    _logger.LogError("deva connected2");

                }
                catch (Exception ex)
                {
                    _logger.LogError("dev connect ex:" + ex.Message);
                    return;
                }
                bool[] stat;
                // No retry limit: each round that misses 180F/2A19 takes 10 s inside NotFound and
                // then tries again.
                do
                {
                    
                    stat = await NotFound();
                    _logger.LogError("deva connected1");


                } while (stat[0] == false || stat[1] == false);
               
                    await Subscribe();
                

            }


        }
        /// <summary>
        /// Reports whether service 180F (matched by the prefix of its 128-bit UUID) exposes
        /// characteristic 2A19. It returns early when both flags are set and otherwise pauses 10 s
        /// before returning the partial result.
        /// </summary>
        private async Task<bool[]> NotFound()
        {
            bool[] datas = new bool[2];
            foreach (var serv in await device.GetServicesAsync())
            {
                var uuid = await serv.GetUUIDAsync();
                if (uuid.StartsWith("0000180f"))
                {
                    _logger.LogError("service found");
                    foreach (var item in await serv.GetCharacteristicsAsync())
                    {
                        var uuid2 = await item.GetUUIDAsync();
                        if (uuid2.StartsWith("00002a19"))
                        {
                            _logger.LogError("char found");

                            datas[0] = true;
                        }
                        // datas[1] becomes true for any characteristic under 180F. Example: if
                        // 2A18 comes before 2A19, the first pass sets only [1], and finding 2A19
                        // then returns [true, true].
                        datas[1] = true;
                        if (datas[0] == true && datas[1] == true)
                        {
                            return datas;
                        }
                    }
                }

                
            }
            GlobalData.logger.Info("NotFound: " + datas[0].ToString()+ datas[1].ToString());
            // Throttles the retry loop in DeviceFind.
            await Task.Delay(10000);
            
            return datas;
          
        }

        /// <summary>
        /// Resets the restart count and tap state, hooks Device_Disconnected, and attaches handlers
        /// to 2A19 and 2A18 under service 180F. Notifications are started only for 2A19.
        /// </summary>
        public async Task Subscribe()
        {
            started = 0;
            device.Disconnected += Device_Disconnected;
            tapped = 0;
            is_TapGestureRecognizer_Tapped_inner = false;
            is_TapGestureRecognizer_Tapped = false;
            string uuidd = "";
            foreach (var subscrs in await device.GetServicesAsync())
            {
                var uuid = await subscrs.GetUUIDAsync();
                if (uuid.StartsWith("0000180f"))
                {
                    foreach (var item in await subscrs.GetCharacteristicsAsync())
                    {

                        try
                        {
                                var uuid2 = await item.GetUUIDAsync();
                                if (uuid2.StartsWith("00002a19"))
                                {
                                    // Fetches the characteristic again by its full UUID, attaches
                                    // OnValue, and asks BlueZ to start notifications so button
                                    // edges arrive as Value events.
                                    gatt = await subscrs.GetCharacteristicAsync(uuid2);
                                    GlobalData.logger.Error("char realy found");
                                    gatt.Value += OnValue;
                                    await gatt.StartNotifyAsync();
                                GlobalData.logger.Error("Subscribed to button state notifications.");
                                }
                                else if(uuid2.StartsWith("00002a18"))
                                {
                                // Only the handler is attached for 2A18; no StartNotifyAsync call
                                // is made for it here.
                                gattBatterie = await subscrs.GetCharacteristicAsync(uuid2);
                                gattBatterie.Value += OnValueBatterie;
                                }
                          
                               


                            }
                        catch (Exception ex)
                        {
                            // An error on any characteristic marks the link as not connected,
                            // detaches both handlers and clears both fields. The loop then
                            // continues with the next characteristic, which can wire a
                            // characteristic again.
                            System.Console.WriteLine("BUTTON ERROR: " + ex.ToString());
                            GlobalData.logger.Error($"BUTTON Error: {ex}");
                            isConnected = false;
                            is_TapGestureRecognizer_Tapped_inner = false;
                            is_TapGestureRecognizer_Tapped = false;
                            // The detach is wrapped because gatt or gattBatterie may still be null
                            // at this point.
                            try
                            {
                                gatt.Value -= OnValue;
                                GlobalData.logger.Error("welreTix.Agent Bluetooth gatt.Value -= OnValue");

                            }
                            catch (Exception r) { };
                            try
                            {
                                gattBatterie.Value -= OnValueBatterie;
                                GlobalData.logger.Error("welreTix.Agent Bluetooth gattBatterie.Value -= OnValueBatterie");
                            }
                            catch (Exception r2) { };
                            gatt =null;
                            gattBatterie = null;


                        }
                    }
                    }
                
            }

        }




        /// <summary>
        /// Groups presses into bursts. The first press of a burst waits in 800 ms steps until no
        /// further press arrives during a step, then acts on the count. Later presses in the same
        /// burst only increment tapped and return.
        /// </summary>
        public async Task OnValue(GattCharacteristic characteristic, GattCharacteristicValueEventArgs args)
        {
            try
            {

            
            // Empty or missing payloads are ignored.
            if (args.Value == null || args.Value.Length == 0)
            {
                return;
            }
            byte buttonState = args.Value[0];

            if (buttonState == 1)
                {
                    tapped++;
                    is_TapGestureRecognizer_Tapped_inner = true;
                    if (is_TapGestureRecognizer_Tapped)
                    {
                        return;
                    }
                    is_TapGestureRecognizer_Tapped = true;

                    // Example: presses at 0, 500 and 1000 ms. The waits end at 800 and 1600 ms
                    // with a new press seen each time, and the one ending at 2400 ms sees none, so
                    // tapped = 3.
                    do
                    {
                        is_TapGestureRecognizer_Tapped_inner = false;

                        await Task.Delay(800);



                    } while (is_TapGestureRecognizer_Tapped_inner == true);

                    // One press triggers the emergency settings call with false; three presses
                    // trigger it with true, logged as a false alert. Any other count sends
                    // nothing. The group id is passed as a string only when it has a value.
                    switch (tapped)
                    {
                        case 1:
                            if (GlobalData.GroupId.HasValue)
                            {
                                await welretixRestClient.Instance.TriggerDeviceEmergencySettings(false, GlobalData.GroupId.ToString());
                            }
                            else
                            {
                                await welretixRestClient.Instance.TriggerDeviceEmergencySettings(false, null);
                            }
                            System.Console.WriteLine("Send Alert " + GlobalData.GroupId.ToString());
                            GlobalData.logger.Info("Send Alert");
                            break;
                        case 3:
                            if (GlobalData.GroupId.HasValue)
                            {
                                await welretixRestClient.Instance.TriggerDeviceEmergencySettings(true, GlobalData.GroupId.ToString());
                            }
                            else
                            {
                                await welretixRestClient.Instance.TriggerDeviceEmergencySettings(true, null);
                            }
                            System.Console.WriteLine("Send False Alert " + GlobalData.GroupId.ToString());
                            GlobalData.logger.Info("Send False Alert");
                            break;
                        default:
                            System.Console.WriteLine("Send Nothing!!");
                            GlobalData.logger.Info("Send Nothing!! tapped : " + tapped);

                            break;
                    }
                    // Ends the burst so the next press starts a new one. An exception above skips
                    // this reset and leaves the outer flag set.
                    is_TapGestureRecognizer_Tapped = false;
                    tapped = 0;

                }

                // Any value other than 1 is logged as Released. Presses that joined an existing
                // burst returned earlier and do not reach this log.
                System.Console.WriteLine("Button state changed: " + (buttonState == 1 ? "Pressed" : "Released"));
                GlobalData.logger.Info("Button state changed: " + (buttonState == 1 ? "Pressed" : "Released"));



            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Button state changed ERROR: " + ex);
                GlobalData.logger.Error("Button state changed ERROR: " + ex);

            }
        }


        /// <summary>
        /// Treats the first byte of a 2A18 value as the battery level. Below 20 it sends one
        /// device-battery incident ticket per connection, guarded by _isDone.
        /// </summary>
        public async Task OnValueBatterie(GattCharacteristic characteristic, GattCharacteristicValueEventArgs args)
        {
           
            if (args.Value == null || args.Value.Length == 0)
            {
                return;
            }
            byte buttonState = args.Value[0];
            // The byte ranges from 0 to 255, so levels 0 to 19 trigger the warning.
            if(buttonState<20)
            {
                if(_isDone==false)
                {
                    _isDone = true;
                    ConnectionsMediator connection = GlobalData.Connection;
                    await connection.SendDeviceIncident(new CreateDeviceTicketDto
                    {
                        Name = "Alarmknopf Batteriestand niedrig | " + GlobalData.CurrentDeviceData.Name,
                        Description = "Der Batteriestand ist unter 20%",
                        WarningType = "ButtonBatteryWarning:" + GlobalData.DeviceId,
                        HardwareId = GlobalData.DeviceId,
                        ResellerId = GlobalData.ResellerId,
                        CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                        CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
                    }, TicketCustomNotificationType.ManAnDeviceBatteryWarning);
                }


            }
        }



        /// <summary>
        /// Handles the drop of a subscribed link. It detaches this handler and both value handlers,
        /// clears the shared state, and sends a connection-lost incident ticket.
        /// </summary>
        private async Task Device_Disconnected(Device sender, BlueZEventArgs eventArgs)
        {
           // Re-arms the low-battery ticket for the next connection.
           _isDone = false;
            device.Disconnected -= Device_Disconnected;
            // The detach is wrapped because the fields may be null, for example after Subscribe's
            // catch cleared them.
            try
            {
                gatt.Value -= OnValue;
                GlobalData.logger.Error("welreTix.Agent Bluetooth gatt.Value -= OnValue");

            }
            catch (Exception r) { };
            try
            {
                gattBatterie.Value -= OnValueBatterie;
                GlobalData.logger.Error("welreTix.Agent Bluetooth gattBatterie.Value -= OnValueBatterie");
            }
            catch (Exception r2) { };
            isConnected = false;
            isDisconnected = true;
            gatt = null;
            gattBatterie = null;
            // With device null, a later DeviceFind waits again for a new DeviceFound match.
            device = null;
            GlobalData.logger.Error("closed");
            ConnectionsMediator connection = GlobalData.Connection;
            await connection.SendDeviceIncident(new CreateDeviceTicketDto
            {
                Name = "Alarmknopf hat die Verbindung verloren | " + GlobalData.CurrentDeviceData.Name,
                Description = "Alarmknopf hat die Verbindung verloren!",
                WarningType = "ButtonConnectionWarning:" + GlobalData.DeviceId,
                HardwareId = GlobalData.DeviceId,
                ResellerId = GlobalData.ResellerId,
                CustomerId = GlobalData.CustomerId?? Guid.Empty,
                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty
            }, TicketCustomNotificationType.ManAnDeviceConnectionWarning);
        }

        private void Connection_StateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
        }
        /// <summary>
        /// Reacts to the press count when the press timer fires. One press prints an alarm line,
        /// three presses print a fail-alarm line, and then the counter resets and the timer stops,
        /// so _pressedTimer must be set before this runs.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
          if(_pressedCounter== 1)
            {
                System.Console.WriteLine("TRIGGER ALARM!!!");
            }
            if (_pressedCounter == 3)
            {
                System.Console.WriteLine("TRIGGER FAIL ALARM!!!");

            }
            _pressedCounter = 0;
            _pressedTimer.Stop();
            System.Console.WriteLine("PRESSEDTIMER STOPPED!");
        }
    }
}
