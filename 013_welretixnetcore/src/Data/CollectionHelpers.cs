using System;
using System.Collections;
using System.Collections.Generic;

namespace welreTix.netcore.Data;

/// <summary>
/// Turns any sequence into a read-only collection with a known Count, and enumerates only when
/// nothing can be wrapped.
/// </summary>
internal static class CollectionHelpers
{
    /// <summary>
    /// Throws on null; an empty sequence gives an empty collection, and wrapped sources still show
    /// later changes made to them.
    /// </summary>
    public static IReadOnlyCollection<T> ReifyCollection<T>(IEnumerable<T> source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        // If it's already a reified collection then just return it
        if (source is IReadOnlyCollection<T> readOnlyCollection)
        {
            return readOnlyCollection;
        }

        // If it implements the genric ICollection<T> then we can just wrap it and avoid iterating it
        if (source is ICollection<T> collection)
        {
            return new CollectionWrapper<T>(collection);
        }

        // If it implements the non genric ICollection then we can just wrap it and avoid iterating it
        if (source is ICollection nongenericCollection)
        {
            return new NongenericCollectionWrapper<T>(nongenericCollection);
        }

        // Plain sequences are copied once here, so a lazy query is run exactly once and never
        // re-run later.
        return new List<T>(source);
    }

    /// <summary>
    /// Exposes an untyped collection as typed; each item is cast while enumerating, so a wrong item
    /// type fails at that point.
    /// </summary>
    private sealed class NongenericCollectionWrapper<T> : IReadOnlyCollection<T>
    {
        private readonly ICollection _collection;

        public int Count => _collection.Count;

        public NongenericCollectionWrapper(ICollection collection)
        {
            _collection = collection ?? throw new ArgumentNullException(nameof(collection));
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (T item in _collection)
                yield return item;
        }

        /// <summary>
        /// The untyped enumerator hands back the items as they are, without the cast.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => _collection.GetEnumerator();
    }

    /// <summary>
    /// Forwards Count and enumeration to the wrapped collection, and the interface offers no way to
    /// change it.
    /// </summary>
    private sealed class CollectionWrapper<T> : IReadOnlyCollection<T>
    {
        private readonly ICollection<T> _collection;

        public int Count => _collection.Count;

        public CollectionWrapper(ICollection<T> collection)
        {
            _collection = collection ?? throw new ArgumentNullException(nameof(collection));
        }

        public IEnumerator<T> GetEnumerator() => _collection.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _collection.GetEnumerator();
    }
}
