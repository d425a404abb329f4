// Stand-in for UniTask's Addressables support: ToUniTask() and await on AsyncOperationHandle(<T>), completing when the handle does.
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        // A failed handle faults the task with its OperationException.
        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle)
        {
            var promise = new UniTaskPromise<T>();
            handle.Completed += h =>
            {
                if (h.Status == AsyncOperationStatus.Failed)
                    promise.TrySetException(h.OperationException ?? new System.Exception("Addressables operation failed: " + h.DebugName));
                else
                    promise.TrySetResult(h.Result);
            };
            return new UniTask<T>(promise);
        }

        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();
    }
}
