/*
 * Fixed-capacity cache in which a dictionary maps each key to its node in a linked list ordered
 * from most to least recently used. A read or write of a key moves its node to the front, and
 * adding a new key to a full cache first evicts the tail.
 */
using System;
using System.Collections.Generic;

namespace Core.ToolKits
{
    public class LRUCache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<LRUCacheItem>> _cacheMap = new();
        
        
        private readonly LinkedList<LRUCacheItem> _lruList = new();
        
        public LRUCache(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentException("Capacity must be positive");
            }
            _capacity = capacity;
        }
        
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (!_cacheMap.TryGetValue(key, out var node))
            {
                value = default(TValue);
                return false;
            }
            
            // Relinking the known node costs O(1), and the node object stays the same, so the
            // dictionary entry remains valid.
            _lruList.Remove(node);
            _lruList.AddFirst(node);
            
            value = node.Value.Value;
            return true;
        }
        
        public void Add(TKey key, TValue value)
        {
            // Updating an existing key only refreshes its value and position; it never evicts.
            if (_cacheMap.TryGetValue(key, out var existingNode))
            {
                _lruList.Remove(existingNode);
                existingNode.Value.Value = value;
                _lruList.AddFirst(existingNode);
                return;
            }
            
            // Capacity 2: add A, add B, read A, then adding C evicts B, the least recently
            // touched.
            if (_cacheMap.Count >= _capacity)
            {
                RemoveLeastRecentlyUsed();
            }
            
            var newNode = new LinkedListNode<LRUCacheItem>(new LRUCacheItem { Key = key, Value = value });
            _lruList.AddFirst(newNode);
            _cacheMap.Add(key, newNode);
        }
        
        public void Clear()
        {
            _cacheMap.Clear();
            _lruList.Clear();
        }
        
        private void RemoveLeastRecentlyUsed()
        {
            var lastNode = _lruList.Last;
            _lruList.RemoveLast();
            // The item stores its own key so that the evicted tail can also be removed from the
            // dictionary.
            _cacheMap.Remove(lastNode.Value.Key);
        }
        
        public int Count => _cacheMap.Count;
        public bool ContainsKey(TKey key) => _cacheMap.ContainsKey(key);

        public class LRUCacheItem
        {
            public TKey Key;
            public TValue Value;
        }
    }
}
