using System;
using System.Threading.Tasks;
using Linux.Bluetooth;
using Linux.Bluetooth.Extensions;
using Tmds.DBus;

namespace welreTix.netcore.Controller
{
    public class BlueToothInit
    {
        private const string BlueZPath = "org.bluez";

        private const string script = "NRF.setServices({0x180A: { 0x2A56: { notify: true, readable: true, value: [0x00], description:\"Button State Notification\",onRead: function() { return digitalRead(BTN);}}}}, { advertise: ['180A'], uart: true });" +
            "setWatch(function() {var value = digitalRead(BTN) ? [0x01] : [0x00];NRF.updateServices({ 0x180A: {0x2A56: {value: value,notify: true }}});}, BTN, { edge: 'both', repeat: true, debounce: 50 });";
        private Linux.Bluetooth.Device device = null;

        private DateTime _lastEventTime;
        private TimeSpan _threshold;
        private int _eventCount;
        public async Task Start(bool test)
        {
            _lastEventTime = DateTime.Now;
            _threshold = TimeSpan.FromSeconds(2);
            _eventCount = 0;

            try
            {
                foreach (var adapter in await Linux.Bluetooth.BlueZManager.GetAdaptersAsync())
                {
                    adapter.DeviceFound += (async (Linux.Bluetooth.Adapter sender, Linux.Bluetooth.DeviceFoundEventArgs eventArgs) =>
                    {
                        string alias = null;
                        try
                        {
                            alias = await eventArgs.Device.GetAliasAsync();
                        }
                        catch(Exception exc)
                        {
                            Console.WriteLine(exc.Message);
                            return;
                        }

                        if (alias != null && alias.Contains("Puck.js"))
                        {
                            device = eventArgs.Device;
                            await adapter.StopDiscoveryAsync();
                        }
                        
                    });

                    adapter.PoweredOn += Adapter_PoweredOn;
                    

                    var cts = new System.Threading.CancellationTokenSource();
                    cts.CancelAfter(new TimeSpan(0,0,30));
                    await DeviceFind(adapter, cts.Token);
                   

                }
            }
            catch(Exception exc)
            {
                if(test)
                    Console.WriteLine(exc.Message);
                else
                {
                    throw exc;
                }
            }            
        }
        private async Task Adapter_PoweredOn(Linux.Bluetooth.Adapter sender, Linux.Bluetooth.BlueZEventArgs eventArgs)
        {
            

            await sender.StartDiscoveryAsync();
            
        }
        private static async Task SendCommandToPuck(Linux.Bluetooth.Device device, string jsCommand)
        {
            var uartRxChar = await (await device.GetServiceAsync("6e400001-b5a3-f393-e0a9-e50e24dcca9e"))
                        .GetCharacteristicAsync("6e400002-b5a3-f393-e0a9-e50e24dcca9e");

            if (uartRxChar != null)
            {
                
                var data = System.Text.Encoding.UTF8.GetBytes(jsCommand + "\n");

                await uartRxChar.WriteValueAsync(
                    data,
                    new System.Collections.Generic.Dictionary<string, object>()
                );
            }
        }
        private async Task DeviceFind(Linux.Bluetooth.Adapter adapter, System.Threading.CancellationToken token)
        {
            

            await Task.Delay(10);
            do
            {

            }
            while(device == null && token.IsCancellationRequested==false);

            if(device!=null)
            {
                await device.ConnectAsync();
                if(!await NotFound())
                    await SendCommandToPuck(device, script);
                await Subscribe();
            }
                
        }

        private async Task<bool> NotFound()
        {
            var someService = await device.GetServiceAsync("180A");
            if (someService != null)
            {
                var someCharacteristic = await someService.GetCharacteristicAsync("2A56");
                if (someCharacteristic != null)
                {
                    return true;
                }
            }
            return false;
        }

        public async Task Subscribe()
        {
            var someService = await device.GetServiceAsync("180A");
            if (someService != null)
            {
                var someCharacteristic = await someService.GetCharacteristicAsync("2A56");
                if (someCharacteristic != null)
                {
                    someCharacteristic.Value += (async (Linux.Bluetooth.GattCharacteristic a, Linux.Bluetooth.GattCharacteristicValueEventArgs e) =>
                    {
                        if(e.Value==null || e.Value.Length==0)
                            return;  // Keine Notification

                        var state = e.Value[0];

                        DateTime now = DateTime.Now;
                        if (now - _lastEventTime < _threshold)
                        {
                            if (state == 1)
                            {
                                _eventCount++;
                                Console.WriteLine("ButtonPressedCount: " + _eventCount.ToString());
                            }
                                
                            if (_eventCount >= 3)
                            {
                                _eventCount = 0;
                                _lastEventTime = now;
                                Console.WriteLine($"TRIGGER FAIL ALARM");
                            }
                        }
                        else
                        {
                            if(_eventCount==1)
                            {
                                Console.WriteLine($"TRIGGER ALARM");
                            }
                            _eventCount = 1;
                            _lastEventTime = now;
                        }

                        Console.WriteLine("Button state changed: " + (state == 1 ? "Pressed" : "Released"));

                    });

                    await someCharacteristic.StartNotifyAsync();
                    Console.WriteLine("Subscribed to button state notifications.");
                }
            }
        }

        public async Task Stop()
        {
            return;
        }
        private void Connection_StateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            return;
        }
    }
}
