/*
 * Keeps pending waiters in arrival order in a deque of completion sources. Enqueue appends one to
 * the back and hands out its task, Dequeue completes the front one, and DequeueAll and CancelAll
 * settle every waiter before clearing. TryCancel removes a single waiter by its task. The class
 * takes no lock itself; the cancellation extension wraps its TryCancel call in the caller's mutex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.Collections;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// The default wait queue implementation, which uses a double-ended queue.
    /// </summary>
    /// <typeparam name="T">The type of the results.</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(DefaultAsyncWaitQueue<>.DebugView))]
    internal sealed class DefaultAsyncWaitQueue<T> : IAsyncWaitQueue<T>
    {
        private readonly Deque<TaskCompletionSource<T>> _queue = new Deque<TaskCompletionSource<T>>();
        private int Count { get { return _queue.Count; } }
        bool IAsyncWaitQueue<T>.IsEmpty { get { return Count == 0; } }
        Task<T> IAsyncWaitQueue<T>.Enqueue()
        {
            var source = TaskCompletionSourceExtensions.CreateAsyncTaskSource<T>();
            _queue.AddToBack(source);

            return source.Task;
        }
        void IAsyncWaitQueue<T>.Dequeue(T result)
        {
            // The oldest waiter is released first; TrySetResult leaves an already finished task
            // untouched instead of throwing.
            _queue.RemoveFromFront().TrySetResult(result);
        }

        void IAsyncWaitQueue<T>.DequeueAll(T result)
        {
            foreach (var source in _queue)
                source.TrySetResult(result);
            _queue.Clear();
        }
        bool IAsyncWaitQueue<T>.TryCancel(Task task, CancellationToken cancellationToken)
        {
            // Linear search by reference. A match is canceled with the given token and removed by
            // index; false means the task is no longer queued, for example because Dequeue already
            // completed it.
            for (var i = 0; i != _queue.Count; ++i)
            {
                if (_queue[i].Task == task)
                {
                    _queue[i].TrySetCanceled(cancellationToken);
                    _queue.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        void IAsyncWaitQueue<T>.CancelAll(CancellationToken cancellationToken)
        {
            foreach (var source in _queue)
                source.TrySetCanceled(cancellationToken);
            _queue.Clear();
        }

        [DebuggerNonUserCode]
        internal sealed class DebugView
        {
            private readonly DefaultAsyncWaitQueue<T> _queue;

            public DebugView(DefaultAsyncWaitQueue<T> queue)
            {
                _queue = queue;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public Task<T>[] Tasks
            {
                get
                {
                    // Copies the waiting tasks front to back; RootHidden makes the debugger list
                    // them directly under the queue.
                    var ret = new List<Task<T>>(_queue._queue.Count);
                    foreach (var source in _queue._queue)
                        ret.Add(source.Task);
                    return ret.ToArray();
                }
            }
        }
    }
}
