/*
 * A bounded key-value cache that evicts the least recently used key. A linked list orders keys
 * from oldest at the head to newest at the tail, and a key-to-node dictionary lets Get move a key
 * to the tail in constant time.
 */
using System.Collections.Generic;

public class LRUCache<K,V> {
   private int capacity;
   private Dictionary<K, V> cacheValues = new Dictionary<K, V>();
   private Dictionary<K, LinkedListNode<K>> cacheKeys = new Dictionary<K, LinkedListNode<K>>();
   private LinkedList<K> lruList = new LinkedList<K>();
   public LRUCache(int capacity){
      this.capacity = capacity;
   }
   public V Get(K key) {
      if (this.cacheKeys.TryGetValue(key, out var node)) {
         lruList.Remove(node);
         lruList.AddLast(node);
         return cacheValues[key];
      }
      return default;
   }

   /// <summary>
   /// Evicts the head first when the cache is full. With capacity 2, adding A, B, then C drops A
   /// unless Get(A) ran in between. The key must not already be present.
   /// </summary>
   public void Add(K key, V val) {
      if (lruList.Count >= capacity) {
         RemoveFirst();
      }
      var ll = lruList.AddLast(key);
      cacheKeys.Add(key, ll);
      cacheValues.Add(key, val);
   }

   private void RemoveFirst() {
      // Remove from LRUPriority
      LinkedListNode<K> node = lruList.First;
      lruList.RemoveFirst();

      // Remove from cache
      cacheKeys.Remove(node.Value);
      cacheValues.Remove(node.Value);
   }
}
