// Stand-in for UniTask's extension methods: Forget, ContinueWith, and awaiting Unity's AsyncOperation on the frame loop.
using System;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // Fire and forget: a failure is logged with Debug.LogException.
        public static void Forget(this UniTask task)
        {
            UniTaskPromise promise = task.promise;
            promise?.OnCompleted(promise.LogIfFaulted);
        }

        public static void Forget<T>(this UniTask<T> task)
        {
            UniTaskPromise promise = task.promise;
            promise?.OnCompleted(promise.LogIfFaulted);
        }

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction)
        {
            continuationFunction(await task);
        }
    }

    public static class UnityAsyncExtensions
    {
        // Completes when the operation raises `completed` (at once if it is already done).
        public static UniTask ToUniTask(this AsyncOperation asyncOperation)
        {
            if (asyncOperation.isDone)
                return UniTask.CompletedTask;
            var promise = new UniTaskPromise();
            asyncOperation.completed += _ => promise.TrySetResult();
            return new UniTask(promise);
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            return asyncOperation.ToUniTask().GetAwaiter();
        }
    }
}
