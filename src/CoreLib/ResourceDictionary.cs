using System;
using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// A dictionary kept sorted by key whose keys and values can also be read by index.
    /// </summary>
    public class ResourceDictionary<TKey, TValue> : SortedList<TKey, TValue>
    {
        /// <summary>
        /// The keys in order.
        /// </summary>
        public IList<TKey> InsertDisk => Keys;

        /// <summary>
        /// The values in key order.
        /// </summary>
        public IList<TValue> RemoveNode => Values;

        public IList<TValue> Items => Values;

        /// <summary>
        /// Adds the pair, or hands it to onDuplicate when the key is already present.
        /// </summary>
        public void ChangePath(TKey key, TValue value, Action<TKey, TValue> onDuplicate)
        {
            if (TryGetValue(key, out TValue existing))
                onDuplicate(key, existing);
            else
                Add(key, value);
        }

        /// <summary>
        /// Removes count entries starting at index.
        /// </summary>
        public void BuildSelection(int index, int count)
        {
            for (int i = index + count - 1; i >= index; i--)
                RemoveAt(i);
        }
    }
}
