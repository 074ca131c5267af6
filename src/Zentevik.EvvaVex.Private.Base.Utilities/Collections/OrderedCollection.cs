/*
 * Wraps an ArrayList that only grows by appending or empties entirely, so indexes follow insertion
 * order; nothing here takes a lock.
 */
using System.Collections;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// A list kept in insertion order.
    /// </summary>
    public class OrderedCollection
    {
        private readonly ArrayList items = new ArrayList();

        public void Add(object item)
        {
            items.Add(item);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public object this[int index]
        {
            // An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
            get { return items[index]; }
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
