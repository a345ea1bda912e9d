/*
 * Creates the shared BasicDeviceWatcher in GlobalData, waits until the device id is known,
 * initializes it and then runs two periodic loops side by side. One loop calls WatchDevices and
 * the other calls Watch. Both do work only while GlobalData.BasicDeviceWatcherTaskRunning and
 * GlobalData.IsGateway are true, and otherwise idle in 400 ms steps. ExecuteAsync waits until both
 * loops end or the stopping token is cancelled.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    internal class BasicDeviceWatcherService : BackgroundService
    {
        private readonly IDataCore? _dataCore;
        private readonly ILogger<BasicDeviceWatcherService> _logger;
        public BasicDeviceWatcherService(ILogger<BasicDeviceWatcherService> logger, IDataCore dataCore)
        {
            _logger = logger;
            try
            {
                _dataCore = dataCore;
            }
            catch (System.Exception ex)
            {
                _logger.LogError("BasicDeviceWatcherService CTOR : " + ex.Message);
                throw;
            }
        }


        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent BasicDeviceWatcher Started.");

            // The watcher is stored in GlobalData before the device id is known, built with the
            // stopping token and this service's logger.
            GlobalData.BasicDeviceWatcher = new netcore.BasicDeviceWatcher(stoppingToken, _logger);
            
            do
            {
                // Polls every 5 seconds; cancellation is checked only after each wait.
                if (GlobalData.DeviceId != Guid.Empty)
                    break;

                await Task.Delay(5000);
                if (stoppingToken.IsCancellationRequested)
                    return;
                _logger.LogInformation("welreTix.Agent BasicDeviceWatcher No Device ID");
            }
            while (true);


            await GlobalData.BasicDeviceWatcher.InitStart();
            _logger.LogInformation("welreTix.Agent BasicDeviceWatcher INIT");

            GlobalData.BasicDeviceWatcherTaskDelay = 900000;
            // Both loops gate their work on this flag, so while it is false they keep polling
            // every 400 ms instead of ending.
            GlobalData.BasicDeviceWatcherTaskRunning = true;

            var tasks = new List<Task>() { BasicDeviceHeartbeat(stoppingToken), BasicDeviceLimits(stoppingToken) };

            _logger.LogInformation("welreTix.Agent BasicDeviceWatcher Task.WaitAll");
            // Waits synchronously for both loops to finish, or stops waiting once stoppingToken is
            // cancelled.
            Task.WaitAll(tasks, stoppingToken);

            _logger.LogInformation("welreTix.Agent BasicDeviceWatcher stopped.");

        }

        /// <summary>
        /// Each pass calls WatchDevices, logs any exception and keeps looping, then waits
        /// GlobalData.PingedDevicesTimeStamp seconds (a value of 30 gives a 30-second interval);
        /// cancellation ends the loop only after the current wait.
        /// </summary>
        private async Task BasicDeviceHeartbeat(CancellationToken stoppingToken)
        {
            do
            {
                if (GlobalData.BasicDeviceWatcherTaskRunning && GlobalData.IsGateway)
                {
                    try
                    {
                        await GlobalData.BasicDeviceWatcher.WatchDevices();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent BasicDeviceHeartbeat EX: " + ex);
                    }

                    await Task.Delay(TimeSpan.FromSeconds(GlobalData.PingedDevicesTimeStamp));
                }
                else
                {
                    await Task.Delay(400);
                }

            }
            while (!stoppingToken.IsCancellationRequested);
        }

        /// <summary>
        /// Same gating and schedule as BasicDeviceHeartbeat, but calls Watch; both loops read
        /// PingedDevicesTimeStamp, so they run at the same interval.
        /// </summary>
        private async Task BasicDeviceLimits(CancellationToken stoppingToken)
        {
            do
            {
                if (GlobalData.BasicDeviceWatcherTaskRunning && GlobalData.IsGateway)
                {
                    try
                    {
                        await GlobalData.BasicDeviceWatcher.Watch();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent BasicDeviceLimits EX: " + ex);
                    }

                    await Task.Delay(TimeSpan.FromSeconds(GlobalData.PingedDevicesTimeStamp));
                }
                else
                {
                    await Task.Delay(400);
                }

            }
            while (!stoppingToken.IsCancellationRequested);
        }

    }
}
