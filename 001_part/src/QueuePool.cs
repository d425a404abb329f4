/*
 * Pools Queue instances per element type on a stack. Claim reuses the most recently released queue
 * or allocates a new one, Release clears a queue and pushes it back, and the non-generic Release
 * infers T.
 */
using System.Collections.Generic;
using UnityEngine;

public static class QueuePool {
   public static void Release<T>(Queue<T> queue) => QueuePool<T>.Release(queue);
}

public static class QueuePool <T> {

   public static Queue<T> Claim() {
      return stack.Count > 0 ? stack.Pop() : new Queue<T>();
   }

   public static void Release(Queue<T> queue) {
      if (queue == null) {
         Debug.LogError($"null was released into {nameof(QueuePool<T>)}<{typeof(T)}>");
         return;
      }
      queue.Clear();
      stack.Push(queue);
   }

   private static Stack<Queue<T>> stack = new Stack<Queue<T>>();

}
