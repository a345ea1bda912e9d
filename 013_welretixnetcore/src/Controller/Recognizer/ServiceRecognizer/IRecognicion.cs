/*
 * Declares a recognizer with async Start and Stop that raises OnResult with a string array.
 */
using System;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.Recognizer.ServiceRecognizer
{
    interface IRecognicion
    {
        event EventHandler<string[]> OnResult;
        Task Stop();
        Task Start();
    }
}
