/*
 * Keeps up to a fixed number of key/value pairs and evicts the least recently used pair when a new
 * key arrives at capacity. A dictionary maps each key to its node in a linked list ordered from
 * least to most recently used. A successful read moves the node to the tail, and eviction removes
 * the head. Every public operation locks the same object, so the map and the list always change
 * together.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Physics.Cache
{
    public class LruCache<K, V> where K : IEquatable<K>
    {
        private int capacity;
        private object m_Lock = new object();
        /// <summary>
        /// Each key maps to its own list node, so a hit can be moved to the tail without searching
        /// the list.
        /// </summary>
        private Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>> cacheMap = new Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>>();
        private LinkedList<LRUCacheItem<K, V>> lruList = new LinkedList<LRUCacheItem<K, V>>();

        public LruCache(int capacity)
        {
            this.capacity = capacity;
        }

        public V Get(K key)
        {
            V val;

            if (TryGetValue(key, out val))
            {
                return val;
            }
            return default(V);
        }
        /// <summary>
        /// On a hit the value is read first and then the node moves to the tail, marking it most
        /// recently used. On a miss, value is the default of V.
        /// </summary>
        public bool TryGetValue(K key, out V value)
        {
            lock (m_Lock)
            {
                LinkedListNode<LRUCacheItem<K, V>> node;

                if (cacheMap.TryGetValue(key, out node))
                {
                    value = node.Value.value;
                    lruList.Remove(node);
                    lruList.AddLast(node);

                    return true;
                }
            }
            value = default(V);
            return false;
        }
        
        /// <summary>
        /// If the key is already present, the stored value is left as it is, and the entry only
        /// becomes most recently used through TryGetValue. TryGetValue takes the same lock again,
        /// which a C# lock allows on the thread that already holds it.
        /// </summary>
        public void Add(K key, V val)
        {

            lock (m_Lock)
            {
                V value;
                if (!TryGetValue(key, out value))
                {
                    // Evicting before inserting keeps Count at or below capacity. For example, a
                    // capacity of 2 holding a then b drops a when c is added.
                    if (cacheMap.Count >= capacity)
                    {
                        RemoveFirst();
                    }

                    LinkedListNode<LRUCacheItem<K, V>> node = new LinkedListNode<LRUCacheItem<K, V>>(new LRUCacheItem<K, V>(key, val));
                    lruList.AddLast(node);
                    cacheMap.Add(key, node);
                }
            }
        }

        public void Clear()
        {
            lock (m_Lock)
            {
                cacheMap = new Dictionary<K, LinkedListNode<LRUCacheItem<K, V>>>();
                lruList = new LinkedList<LRUCacheItem<K, V>>();
            }
        }

        /// <summary>
        /// Callers must hold m_Lock. The item keeps its own key so the map entry for the evicted
        /// head can be removed as well.
        /// </summary>
        private void RemoveFirst()
        {
            // Remove from LRUPriority
            LinkedListNode<LRUCacheItem<K, V>> node = lruList.First;
            lruList.RemoveFirst();

            // Remove from cache
            cacheMap.Remove(node.Value.key);
        }
    }

    class LRUCacheItem<K, V>
    {
        public LRUCacheItem(K k, V v)
        {
            key = k;
            value = v;
        }
        public K key;
        public V value;
    }
}
