using System.Collections.Generic;
using UnityEngine;

public static class HashSetPool {
   public static void Release<T>(HashSet<T> set) {
      HashSetPool<T>.Release(set);
   }
}

// permits to reuse HashSet instances in collections with constant instanciation, interation and deletion cost
public static class HashSetPool<T> {
   private static Stack<HashSet<T>> stack = new Stack<HashSet<T>>();

   // returns a clear hashset claimed from the pool
   public static HashSet<T> Claim() {
      return stack.Count > 0 ? stack.Pop() : new HashSet<T>();
   }

   /// <summary>
   /// Releasing null is logged and ignored. A set released twice would be handed out to two
   /// callers.
   /// </summary>
   public static void Release(HashSet<T> set) {
      if (set == null) {
         Debug.LogError($"null was released into HashSetPool<{typeof(T)}>");
         return;
      }

      set.Clear();
      stack.Push(set);
   }
}
