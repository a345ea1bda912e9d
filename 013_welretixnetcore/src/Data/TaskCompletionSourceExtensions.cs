/*
 * Helpers for creating and completing TaskCompletionSource objects. One factory makes sources
 * whose continuations run asynchronously. Two TryCompleteFromCompletedTask overloads copy a
 * finished task's fault, cancellation or result onto a source. Cancellation details are read by
 * calling WaitAndUnwrapException from TaskExtensions, which throws the OperationCanceledException
 * that carries the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Data
{
    public static class TaskCompletionSourceExtensions
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting the source from running inline on the
        /// thread that calls TrySetResult or a similar method.
        /// </summary>
        public static TaskCompletionSource<TResult> CreateAsyncTaskSource<TResult>()
        {
            return new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// The task should already be complete, because task.Result blocks otherwise. Returns false
        /// when the source was already completed. The constraint lets a Task of a derived type
        /// complete a source of its base type.
        /// </summary>
        public static bool TryCompleteFromCompletedTask<TResult, TSourceResult>(this TaskCompletionSource<TResult> @this, Task<TSourceResult> task)
           where TSourceResult : TResult
        {
            if (@this == null)
            {
                throw new ArgumentNullException("this");
            }
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            if (task.IsFaulted)
            {
                // Passes the original exceptions rather than the AggregateException wrapper.
                return @this.TrySetException(task.Exception.InnerExceptions);
            }
            if (task.IsCanceled)
            {
                try
                {
                    task.WaitAndUnwrapException();
                }
                catch (OperationCanceledException ex)
                {
                    CancellationToken canellationToken = ex.CancellationToken;
                    // Passes the token on only when it was actually cancelled; otherwise the
                    // source is cancelled without a token.
                    return canellationToken.IsCancellationRequested ? @this.TrySetCanceled(canellationToken) : @this.TrySetCanceled();
                }
            }
            return @this.TrySetResult(task.Result);
        }

        public static bool TryCompleteFromCompletedTask<TResult>(this TaskCompletionSource<TResult> @this, Task task, Func<TResult> resultFunc)
        {
            if (@this == null)
            {
                throw new ArgumentNullException("this");
            }
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            if (resultFunc == null)
            {
                throw new ArgumentNullException("resultFunc");
            }
            if (task.IsFaulted)
            {
                return @this.TrySetException(task.Exception.InnerExceptions);
            }
            if (task.IsCanceled)
            {
                try
                {
                    task.WaitAndUnwrapException();
                }
                catch (OperationCanceledException ex)
                {
                    CancellationToken canellationToken = ex.CancellationToken;
                    return canellationToken.IsCancellationRequested ? @this.TrySetCanceled(canellationToken) : @this.TrySetCanceled();
                }
            }
            // resultFunc runs only on this success path, after the fault and cancel checks.
            return @this.TrySetResult(resultFunc());
        }
    }
}
