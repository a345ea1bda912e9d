/*
 * Blocking wait helpers for tasks. The WaitAndUnwrapException overloads rethrow a failed task's
 * own exception instead of an AggregateException. The WaitWithoutException overloads wait and drop
 * the task's failure. Every method throws ArgumentNullException on a null task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Data
{
    public static partial class TaskExtensions
    {
        public static void WaitAndUnwrapException(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            // GetAwaiter().GetResult() throws the task's first exception directly, and a
            // TaskCanceledException for a cancelled task.
            task.GetAwaiter().GetResult();
        }

        public static void WaitAndUnwrapException(this Task task, CancellationToken cancellationToken)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            try
            {
                // Wait(token) throws OperationCanceledException directly when the token fires,
                // which skips this catch. A faulted or cancelled task raises an
                // AggregateException, and its first inner exception is passed through
                // ExceptionHelpers.PrepareForRethrow.
                task.Wait(cancellationToken);
            }
            catch (AggregateException ex)
            {
                throw ExceptionHelpers.PrepareForRethrow(ex.InnerException);
            }
        }

        public static TResult WaitAndUnwrapException<TResult>(this Task<TResult> task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            return task.GetAwaiter().GetResult();
        }

        public static TResult WaitAndUnwrapException<TResult>(this Task<TResult> task, CancellationToken cancellationToken)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            try
            {
                task.Wait(cancellationToken);
                // Result cannot block here because Wait has already returned.
                return task.Result;
            }
            catch (AggregateException ex)
            {
                throw ExceptionHelpers.PrepareForRethrow(ex.InnerException);
            }
        }

        public static void WaitWithoutException(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            try
            {
                task.Wait();
            }
            catch (AggregateException)
            {
            }
        }

        public static void WaitWithoutException(this Task task, CancellationToken cancellationToken)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            try
            {
                task.Wait(cancellationToken);
            }
            catch (AggregateException)
            {
                // The task's failure is dropped, but if the token has been cancelled by now,
                // OperationCanceledException is thrown instead.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
