/*
 * Pools List<T> instances per element type on a stack. The Claim overloads pop a released list or
 * allocate one, grow its capacity to fit, and can fill it from a list, an array, a sequence or
 * through a transformer. Release clears the list and pushes it back, so a list must not be used
 * after release. ListPool.Release lets the type argument be inferred.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ListPool {
   public static void Release<T>(List<T> list) {
      ListPool<T>.Release(list);
   }
}

// permits to reuse List instances in collections with constant instanciation, interation and deletion cost
public static class ListPool<T> {
   private static Stack<List<T>> stack = new Stack<List<T>>();

   // returns a clear list claimed from the pool
   public static List<T> Claim(int capacity = 8) {
      // Pooled lists are already empty because Release cleared them; capacity only grows, so a
      // list that held 32 and is claimed with 4 keeps 32.
      if (stack.Count > 0) {
         // if we need more capacity, we allocate right away...

         var list = stack.Pop();

         if (list.Capacity < capacity) {
            list.Capacity = capacity;
         }
         return list;
      }
      return new List<T>(capacity);

   }

   public static List<T> Claim(IList<T> other) {
      var list = stack.Count > 0 ? stack.Pop() : new List<T>(other.Count);

      if (list.Capacity < other.Count) {
         list.Capacity = other.Count;
      }

      for (int sx = 0; sx < other.Count; sx++) {
         list.Add(other[sx]);
      }

      return list;
   }

   /// <summary>
   /// Each source element is mapped through transformer, so the ints 1, 2, 3 with x =&gt; x * 2
   /// give 2, 4, 6.
   /// </summary>
   public static List<T> Claim<U>(Func<U, T> transformer, IList<U> other) {
      var list = stack.Count > 0 ? stack.Pop() : new List<T>(other.Count);

      if (list.Capacity < other.Count) {
         list.Capacity = other.Count;
      }

      for (int sx = 0; sx < other.Count; sx++) {
         list.Add(transformer(other[sx]));
      }

      return list;
   }

   public static List<T> Claim(params T[] values) {
      var list = stack.Count > 0 ? stack.Pop() : new List<T>(values.Length);

      if (list.Capacity < values.Length) {
         list.Capacity = values.Length;
      }

      for (int sx = 0; sx < values.Length; sx++) {
         list.Add(values[sx]);
      }

      return list;
   }

   public static List<T> Claim<U>(Func<U, T> transformer, params U[] values) {
      var list = stack.Count > 0 ? stack.Pop() : new List<T>(values.Length);

      if (list.Capacity < values.Length) {
         list.Capacity = values.Length;
      }

      for (int sx = 0; sx < values.Length; sx++) {
         list.Add(transformer(values[sx]));
      }

      return list;
   }

   public static List<T> Claim(IEnumerable<T> other) {
      // There is no presizing here because the sequence length isn't known; inserting at index 0
      // of the empty list simply appends.
      var list = stack.Count > 0 ? stack.Pop() : new List<T>();
      list.InsertRange(0, other);
      return list;
   }

   public static void Release(List<T> list) {
      // Null is logged and ignored rather than pushed.
      if (list == null) {
         Debug.LogError($"null was released into ListPool<{typeof(T)}>");
         return;
      }

      list.Clear();
      stack.Push(list);
   }
}
