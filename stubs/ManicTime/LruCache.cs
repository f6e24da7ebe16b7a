// Stand-in for ManicTime's SDK (Finkit.ManicTime.Shared): a least-recently-used cache written from the
// plug-in's calls.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared
{
    /// <summary>A thread-safe cache that drops the least recently used entry past its capacity and each entry
    /// not used for its maximum age.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? _capacity;
        private readonly TimeSpan _maxAge;
        private readonly Action<TKey, TValue> _removed;
        private readonly Dictionary<TKey, LinkedListNode<Entry>> _entries;
        /// <summary>The entries, the most recently used first.</summary>
        private readonly LinkedList<Entry> _byUse = new LinkedList<Entry>();

        /// <summary>Initializes a new instance of the <see cref="LruCache{TKey, TValue}"/> class.</summary>
        /// <param name="capacity">The most entries kept; no bound when null.</param>
        /// <param name="maxAge">How long an entry that is not used is kept.</param>
        /// <param name="comparer">Compares the keys; the default comparer when null.</param>
        /// <param name="removed">Hears of each entry that goes, when given.</param>
        public LruCache(int? capacity, TimeSpan maxAge, IEqualityComparer<TKey> comparer,
            Action<TKey, TValue> removed)
        {
            _capacity = capacity;
            _maxAge = maxAge;
            _removed = removed;
            _entries = new Dictionary<TKey, LinkedListNode<Entry>>(comparer ?? EqualityComparer<TKey>.Default);
        }

        /// <summary>Sets the value of the key, as the most recently used entry.</summary>
        public TValue this[TKey key]
        {
            set
            {
                lock (_byUse)
                {
                    LinkedListNode<Entry> node;
                    if (_entries.TryGetValue(key, out node))
                        Remove(node);
                    _entries[key] = _byUse.AddFirst(new Entry { Key = key, Value = value, LastUsed = DateTime.UtcNow });
                    RemoveExpired();
                    while (_capacity != null && _entries.Count > _capacity)
                        Remove(_byUse.Last);
                }
            }
        }

        /// <summary>Returns the value of the key and marks it used, or the default value when the key is missing
        /// or gone.</summary>
        public TValue GetValueOrDefault(TKey key)
        {
            lock (_byUse)
            {
                RemoveExpired();
                LinkedListNode<Entry> node;
                if (!_entries.TryGetValue(key, out node))
                    return default(TValue);
                node.Value.LastUsed = DateTime.UtcNow;
                _byUse.Remove(node);
                _byUse.AddFirst(node);
                return node.Value.Value;
            }
        }

        /// <summary>Removes the entries not used for the maximum age, which stand last.</summary>
        private void RemoveExpired()
        {
            DateTime oldest = DateTime.UtcNow - _maxAge;
            while (_byUse.Last != null && _byUse.Last.Value.LastUsed < oldest)
                Remove(_byUse.Last);
        }

        private void Remove(LinkedListNode<Entry> node)
        {
            _byUse.Remove(node);
            _entries.Remove(node.Value.Key);
            _removed?.Invoke(node.Value.Key, node.Value.Value);
        }

        private class Entry
        {
            public TKey Key;
            public TValue Value;
            public DateTime LastUsed;
        }
    }
}
