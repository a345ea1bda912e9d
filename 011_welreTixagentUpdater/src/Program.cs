/*
 * Entry point that builds a single UpdaterService with its control capabilities, then either hands
 * it to the Service Control Manager or, when started under a debugger in an interactive session,
 * drives its start and stop from the console.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;

namespace welreTix.agent_Updater
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new UpdaterService()
                {
                    CanShutdown = true,
                    CanHandlePowerEvent = true,
                    CanHandleSessionChangeEvent = true,
                    CanStop = true,
                    CanPauseAndContinue = true
                }
            };

            // Both conditions are needed; a console launch without a debugger still goes to
            // ServiceBase.Run.
            if (Environment.UserInteractive && Debugger.IsAttached)
            {
                RunInteractiveServices(ServicesToRun);
                return;
            }

            ServiceBase.Run(ServicesToRun);
        }
        static void RunInteractiveServices(ServiceBase[] servicesToRun)
        {
            Console.WriteLine();
            Console.WriteLine("Start der Dienste im interaktiven Modus.");
            Console.WriteLine();


            // OnStart is protected, so reflection on ServiceBase finds it; Invoke dispatches to
            // the UpdaterService override and passes an empty array as the start arguments.
            MethodInfo onStartMethod = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Starte {0} ... ", service.ServiceName);
                onStartMethod?.Invoke(service, new object[] { new string[] { } });
                Console.WriteLine("Gestartet");
            }


            Console.WriteLine();
            Console.WriteLine("Taste drücken, um die Dienste zu stoppen und den Prozess zu beenden ...");
            // Blocks until a key is pressed, while the service timers keep running on their own
            // threads.
            Console.ReadKey();
            Console.WriteLine();


            // OnStop takes no parameters, so null is passed as the argument list.
            MethodInfo onStopMethod = typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Stoppe {0} ... ", service.ServiceName);
                onStopMethod?.Invoke(service, null);
                Console.WriteLine("Gestoppt");
            }


            Console.WriteLine();
            Console.WriteLine("Alle Dienste wurden gestoppt.");

            if (Debugger.IsAttached)
            {
                Console.WriteLine();
                Console.Write("=== Taste drücken zum Beenden ===");
                Console.ReadKey();
            }
        }
    }
}
