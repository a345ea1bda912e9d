// Stands for WPF's System.Windows.MessageBox, which does not exist on this machine: 008's clients show
// the send status and errors with it; here they go to the test output.
namespace System.Windows
{
    internal static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
        }
    }
}
