/*
 * Forwards Release to CListPool<T>, so the element type is inferred from the argument.
 */
using UnityEngine;

public static class CListPool {
   public static void Release<T>(CList<T> list) {
      CListPool<T>.Release(list);
   }
}
