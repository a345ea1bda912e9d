/*
 * Enqueues a waiter and, if the token can ever fire, cancels and removes that same waiter under
 * the supplied mutex.
 */
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Data
{
    internal static class AsyncWaitQueueExtensions
    {
        public static Task<T> Enqueue<T>(this IAsyncWaitQueue<T> @this, object mutex, CancellationToken token)
        {
            // If the token is already canceled, then just return a canceled task.
            if (token.IsCancellationRequested)
                return Task.FromCanceled<T>(token);

            var ret = @this.Enqueue();
            // A token that can never be canceled needs no registration, so the plain task is
            // returned.
            if (!token.CanBeCanceled)
                return ret;

            var registration = token.Register(() =>
            {
                lock (mutex)
                {
                    @this.TryCancel(ret, token);
                }
            }, useSynchronizationContext: false);
            // Disposing the registration once the task settles, however it settles, unhooks the
            // callback from the token.
            ret.ContinueWith(_ => registration.Dispose(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

            return ret;
        }
    }
}
