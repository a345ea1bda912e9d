

namespace welreTix.netcore.Data.OptQuery.Enumerators
{
    /// <summary>
    /// represent a ref struct enumerator. 
    /// </summary>
    public interface IRefEnumerable<T>
    {
        /// <summary>
        /// Call before each read of Current; false means the items have run out.
        /// </summary>
        bool MoveNext();



        /// <summary>
        /// Valid only after MoveNext has returned true.
        /// </summary>
        T Current { get; }

    }
}
