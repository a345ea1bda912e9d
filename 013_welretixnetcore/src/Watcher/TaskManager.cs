/*
 * Bundles running and paused flags with a cancellation source: Cancel cancels the current source,
 * and Renew replaces it. Because this is a struct, each copy holds its own fields.
 */
using System.Threading;

namespace welreTix.netcore.Watcher
{

    struct TaskManager
    {
        internal bool IsRunning;
        internal bool IsPaused;
        internal CancellationTokenSource TokenSorce;

        internal void Cancel()
        {

            TokenSorce.Cancel();
        }
        internal void Renew()
        {
            TokenSorce = new CancellationTokenSource();
        }
    }
}
