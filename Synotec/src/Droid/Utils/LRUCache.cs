using System;
using System.Collections.Generic;

namespace Synotec.Droid.Utils
{
    /// <summary>
    /// Cache that drops its least recently used entries once it holds more than maxItems, or more
    /// than maxBytes as measured by the sizer. Not thread-safe: callers lock it.
    /// </summary>
    public class LRUCache<TKey, TValue> where TValue : class
    {
        readonly int _maxItems;
        readonly int _maxBytes;
        readonly Func<TValue, int> _sizer;
        readonly LinkedList<(TKey Key, TValue Value, int Size)> _order = new LinkedList<(TKey Key, TValue Value, int Size)>();
        readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, int Size)>> _nodes = new Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, int Size)>>();
        int _bytes;

        public LRUCache(int maxItems, int maxBytes, Func<TValue, int> sizer)
        {
            _maxItems = maxItems;
            _maxBytes = maxBytes;
            _sizer = sizer;
        }

        /// <summary>
        /// Null when absent; a hit becomes the most recently used entry.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (!_nodes.TryGetValue(key, out var node))
                    return null;
                _order.Remove(node);
                _order.AddFirst(node);
                return node.Value.Value;
            }
            set
            {
                Remove(key);
                if (value == null)
                    return;
                _nodes[key] = _order.AddFirst((key, value, _sizer(value)));
                _bytes += _order.First.Value.Size;
                while (_order.Count > 1 && (_order.Count > _maxItems || _bytes > _maxBytes))
                    Remove(_order.Last.Value.Key);
            }
        }

        public void Remove(TKey key)
        {
            if (!_nodes.TryGetValue(key, out var node))
                return;
            _order.Remove(node);
            _nodes.Remove(key);
            _bytes -= node.Value.Size;
        }

        public void Purge()
        {
            _order.Clear();
            _nodes.Clear();
            _bytes = 0;
        }
    }
}
