using System.Collections;
using System.Collections.Generic;

namespace PrineFen.Foundation
{
    // The shape of the framework's collections.
    public interface IReadOnlyCollection<T> : IEnumerable<T>
    {
        int Count { get; }
        bool IsEmpty { get; }

        bool Contains(T item);
        T[] ToArray();
    }

    /// <summary>
    /// Adds nothing to the System interface. Inside PrineFen.Foundation this name hides the System
    /// one, as IReadOnlyCollection&lt;T&gt; above does.
    /// </summary>
    public interface IReadOnlyList<T> : System.Collections.Generic.IReadOnlyList<T>
    {
    }

    // A read-only keyed collection.
    public interface IReadOnlyCollection<TKey, TValue>
    {
        TValue this[TKey key] { get; }

        TValue GetValue(TKey key);
    }

    // A read-only view of a list.
    public class ReadOnlyList<T> : IEnumerable<T>
    {
        private readonly IList<T> _items;

        public ReadOnlyList(IList<T> items)
        {
            // The list is kept, not copied, so later changes to it show through. A null list makes
            // every member throw.
            _items = items;
        }

        public int Count { get { return _items.Count; } }
        public T this[int index] { get { return _items[index]; } }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // A read-only view of an array.
    public class ReadOnlyArray<T> : IReadOnlyList<T>
    {
        private readonly T[] _items;

        public ReadOnlyArray(T[] items)
        {
            // A null array becomes an empty one, so Count is 0 and enumerating yields nothing.
            _items = items ?? new T[0];
        }

        public int Count { get { return _items.Length; } }
        public T this[int index] { get { return _items[index]; } }

        public IEnumerator<T> GetEnumerator()
        {
            // The cast picks the generic enumerator; an array's own GetEnumerator returns only the
            // non-generic one.
            return ((IEnumerable<T>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Only named by four "using TileId = PrineFen.Foundation.ImmutablePoint2<int>;" aliases; the game's TileId stands for it.
    public struct ImmutablePoint2<T>
    {
    }
}
