/*
 * Wraps a generic Dictionary<Key, Value> and exposes it through the non-generic IDictionary
 * interface. Almost every member forwards to the inner dictionary cast to IDictionary or
 * ICollection, so keys and values travel as object and the inner dictionary checks their types.
 * Only ContainsKey and AddRange use the typed API directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CalvaTo.Controls
{
    public class ADictionary<Key, Value> : IDictionary
    {
        /// <summary>
        /// The only storage. Every member reads or writes this instance, and nothing here locks it.
        /// </summary>
        private Dictionary<Key, Value> dic;
        public ADictionary()
        {
            dic = new Dictionary<Key, Value>();
        }

        public object this[object key]
        {
            get
            {
                // Through IDictionary, a missing key returns null instead of throwing
                // KeyNotFoundException.
                return ((IDictionary)dic)[key];
            }

            set
            {
                ((IDictionary)dic)[key] = value;
            }
        }

        public bool IsFixedSize => ((IDictionary)dic).IsFixedSize;

        public bool IsReadOnly => ((IDictionary)dic).IsReadOnly;

        public System.Collections.ICollection Keys => ((IDictionary)dic).Keys;

        public System.Collections.ICollection Values => ((IDictionary)dic).Values;

        public int Count => ((System.Collections.ICollection)dic).Count;

        public bool IsSynchronized => ((System.Collections.ICollection)dic).IsSynchronized;

        public object SyncRoot => ((System.Collections.ICollection)dic).SyncRoot;

        public void Add(object key, object value)
        {
            ((IDictionary)dic).Add(key, value);
        }

        public void Clear()
        {
            ((IDictionary)dic).Clear();
        }

        public bool Contains(object key)
        {
            return ((IDictionary)dic).Contains(key);
        }

        public bool ContainsKey(Key key)
        {
            return dic.ContainsKey(key);
        }

        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)dic).CopyTo(array, index);
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return ((IDictionary)dic).GetEnumerator();
        }

        public void Remove(object key)
        {
            ((IDictionary)dic).Remove(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)dic).GetEnumerator();
        }

        /// <summary>
        /// Keeps existing entries, so a key already present is skipped and the first value wins.
        /// Null or empty input returns with no change. Example: inner {a:1} plus e {a:2, b:3} gives
        /// {a:1, b:3}.
        /// </summary>
        public void AddRange(IDictionary<Key, Value> e)
        {
            if (e == null || e.Count == 0) return;
            foreach (var item in e)
            {
                if (!dic.ContainsKey(item.Key))
                    dic.Add(item.Key, item.Value);
            }
        }
    }
}
