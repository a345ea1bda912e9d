using System.Linq;
using System.Threading.Tasks;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// A queue of <see cref="TaskCompletionSource{T}"/> instances waiting for completion.
    /// </summary>
    /// <typeparam name="T">The type of the results. If this isn't needed, use <see cref="object"/>.</typeparam>
    internal interface IAsyncWaitQueue<T>
    {
        /// <summary>
        /// Gets whether the queue is empty.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Creates a new entry and queues it.
        /// </summary>
        Task<T> Enqueue();

        /// <summary>
        /// Removes a single entry in the queue and completes it. This method assumes the queue is not empty.
        /// </summary>
        /// <param name="result">The result used to complete the entry.</param>
        void Dequeue(T result = default(T));

        /// <summary>
        /// Removes all entries in the queue and completes them.
        /// </summary>
        /// <param name="result">The result used to complete the entries.</param>
        void DequeueAll(T result = default(T));

        /// <summary>
        /// Removes a specific task from the queue (if it is in the queue) and cancels it.
        /// </summary>
        /// <param name="task">The task to cancel.</param>
        /// <param name="cancellationToken">The cancellation token to use to cancel the task.</param>
        bool TryCancel(Task task, CancellationToken cancellationToken);

        /// <summary>
        /// Removes all entries from the queue and cancels them.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to use to cancel the tasks.</param>
        void CancelAll(CancellationToken cancellationToken);
    }
}
