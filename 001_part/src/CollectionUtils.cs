/*
 * Copies every entry of source into destination, overwriting values for keys already there, and
 * returns destination so calls can chain.
 */
using System.Collections.Generic;

public static class CollectionUtils {
   public static Dictionary<TKey, TValue> Merge<TKey, TValue>(this Dictionary<TKey, TValue> destination, Dictionary<TKey, TValue> source) {
      foreach (var kv in source) {
         destination[kv.Key] = kv.Value;
      }
      return destination;
   }
}
