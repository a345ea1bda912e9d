/*
 * Listens on a named pipe for a single client and turns its text messages into Stop or Restart
 * event calls. Start waits for a connection, then reads up to 4096 bytes at a time and decodes
 * each read as UTF-8. The text "end" raises Stop, and any text starting with "Restart" raises
 * Restart with its parsed fields. Either command ends the method. Handlers attached when a message
 * arrives are the ones called; when none are attached, the ?. operator skips the call.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace welreTix.amtnew
{
    class AmtCommunicationClass
    {
        /// <summary>
        /// Receives the seconds and the optional third field parsed from a
        /// "Restart#&lt;seconds&gt;#&lt;text&gt;" message, or null as the second argument when
        /// there is no third field.
        /// </summary>
        internal event Func<int, string, Task> Restart;
        internal event Func<Task> Stop;

        internal async Task Start()
        {

            // The using declaration disposes the pipe whenever Start returns, including after the
            // command branches.
            using var server = new NamedPipeServerStream("amtPipe");

            await server.WaitForConnectionAsync();

            Console.WriteLine("Client connected.");
            while (true)
            {

                // Each read is handled as one whole message, so a command matches only when it
                // arrives alone in a single read of at most 4096 bytes.
                byte[] buffer = new byte[4096];

                int bytesRead = await server.ReadAsync(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    try
                    {
                        string message = Encoding.UTF8.GetString(buffer, 0, bytesRead);




                        if (!string.IsNullOrEmpty(message))
                        {
                            if (message == "end")
                            {
                                Stop?.Invoke();
                                return;
                            }
                            if (message.StartsWith("Restart"))
                            {
                                // For example, "Restart#30#abc" splits to ["Restart","30","abc"]
                                // and raises Restart(30, "abc"), and "Restart#30" raises
                                // Restart(30, null). "Restart#x" or plain "Restart" raises
                                // nothing.
                                string[] arr = message.Split("#");
                                if (arr.Length > 1 && int.TryParse(arr[1], out int sleepInSeconds))
                                {
                                    if (arr.Length > 2)
                                    {
                                        Restart?.Invoke(sleepInSeconds, arr[2]);
                                    }
                                    else
                                    {
                                        Restart?.Invoke(sleepInSeconds, null);
                                    }
                                }


                                // The method returns whether or not the seconds parsed, so any
                                // message starting with "Restart" ends listening.
                                return;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                else
                {
                    return;
                }

                // Messages that are not recognised only pause the loop. A closed
                // pipe returns 0 bytes, which ends this method.
                await Task.Delay(100);
            }
        }


    }

}
