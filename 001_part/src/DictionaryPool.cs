/*
 * Pools Dictionary instances per key and value type on a stack. Claim pops a cleared dictionary or
 * allocates a new one, Release clears a dictionary and pushes it back, and the non-generic Release
 * lets the compiler infer the type arguments.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DictionaryPool {
   public static void Release<TKey, TValue>(Dictionary<TKey, TValue> dict) => DictionaryPool<TKey, TValue>.Release(dict);
}

public static class DictionaryPool <TKey, TValue> {

   /// <summary>
   /// capacity applies only when a new dictionary is allocated. A reused one keeps the capacity it
   /// grew to before, because Clear does not shrink it.
   /// </summary>
   public static Dictionary<TKey, TValue> Claim(int capacity = 4) {
      return stack.Count > 0 ? stack.Pop() : new Dictionary<TKey, TValue>(capacity);
   }

   public static Dictionary<TKey, TValue> Claim(IDictionary<TKey, TValue> other) {
      var dict = stack.Count > 0 ? stack.Pop() : new Dictionary<TKey, TValue>(other.Count);
      foreach (var kv in other) {
         dict.Add(kv.Key, kv.Value);
      }
      return dict;
   }

   public static void Release(Dictionary<TKey, TValue> dict) {
      if (dict == null) {
         Debug.LogError($"null was released into {nameof(DictionaryPool<TKey, TValue>)}<{typeof(TKey)}, {typeof(TValue)}>");
         return;
      }
      dict.Clear();
      stack.Push(dict);
   }

   private static Stack<Dictionary<TKey, TValue>> stack = new Stack<Dictionary<TKey, TValue>>();

}
