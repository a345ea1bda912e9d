/*
 * Keeps two named Windows services running: a timer fires every minute and restarts any of the two
 * services that is not in the Running state. Main blocks on an event that is never set here, so
 * the process stays alive while timer callbacks run on thread-pool threads.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Timers;

namespace peldalin
{
    class Program
{
    static ManualResetEvent Wait = new ManualResetEvent(false);

    static void Main(string[] args)
    {
        var timer = new System.Timers.Timer(60000); // 1 minute interval
        timer.Elapsed += (sender, e) => CheckHTTP();
        timer.Start();

        Wait.WaitOne();
    }

    public static void WatchService(string serviceName)
    {
        try
        {
            
            var service = new ServiceController(serviceName);
            int timeoutMilliseconds = 10000; // Adjust the timeout as needed

            int millisec1 = Environment.TickCount;
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            
            // Any state other than Running, including paused or pending states, leads to a stop
            // (if allowed) followed by a start.
            if (service.Status != ServiceControllerStatus.Running) 
            {
                
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    if (service.CanStop)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                }
                int millisec2 = Environment.TickCount;
                // The start wait gets only what remains of the 10-second budget; for example, if
                // stopping took 4000 ms, starting may wait 6000 ms.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
        }
        catch (Exception ex)
        {
            // Failures, including wait timeouts, only go to debug output, and the next timer tick
            // tries again.
            System.Diagnostics.Debug.WriteLine("[welreTix] Exception in WatchService with Message :" + ex.Message);
        }

    }
    internal static void CheckHTTP()
    {
        // The services are checked in turn, so a slow restart of the first delays the check of the
        // second.
        WatchService("welreTix_worker");
        WatchService("welreTix_updater");
    }
}
}
