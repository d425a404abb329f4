// Stand-in for Cysharp's UniTask: UniTask, UniTask<T> and UniTaskVoid over a small promise whose continuations run on the main thread.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    // The shared state of a pending UniTask. Completion runs its continuations at once, on the
    // caller of TrySetResult/TrySetException, which is always the frame loop on the main thread.
    internal class UniTaskPromise
    {
        private Action _continuation;
        public bool IsCompleted;
        public Exception Error;
        // Someone awaited, forgot or read the task; a failure nobody observes by the next frame is logged.
        public bool Observed;
        // The boxed state machine's MoveNext, kept by the async method builders.
        public Action MoveNext;

        public void OnCompleted(Action continuation)
        {
            Observed = true;
            if (IsCompleted)
                continuation();
            else
                _continuation += continuation;
        }

        public void TrySetResult()
        {
            if (!IsCompleted)
                Complete();
        }

        public void TrySetException(Exception error)
        {
            if (IsCompleted)
                return;
            Error = error;
            Complete();
            // A fault nobody has observed is logged on the next Update in this stub. UniTask
            // instead publishes it to its unobserved-exception handler only when the exception's
            // holder is finalized.
            if (!Observed)
            {
                PlayerLoopHelper.Add(PlayerLoopTiming.Update, () =>
                {
                    if (!Observed)
                        LogIfFaulted();
                    return false;
                });
            }
        }

        protected void Complete()
        {
            IsCompleted = true;
            Action continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
        }

        public void ThrowIfFaulted()
        {
            Observed = true;
            if (Error != null)
                ExceptionDispatchInfo.Capture(Error).Throw();
        }

        public void LogIfFaulted()
        {
            if (Error != null && !(Error is OperationCanceledException))
                Debug.LogException(Error);
        }
    }

    internal sealed class UniTaskPromise<T> : UniTaskPromise
    {
        public T Result;

        public void TrySetResult(T result)
        {
            if (IsCompleted)
                return;
            Result = result;
            Complete();
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly UniTaskPromise promise;

        internal UniTask(UniTaskPromise promise)
        {
            this.promise = promise;
        }

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise _promise;

            internal Awaiter(UniTaskPromise promise)
            {
                _promise = promise;
            }

            public bool IsCompleted => _promise == null || _promise.IsCompleted;

            public void GetResult() => _promise?.ThrowIfFaulted();

            public void OnCompleted(Action continuation)
            {
                if (_promise == null)
                    continuation();
                else
                    _promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise<T> promise;
        private readonly T _result;

        public UniTask(T result)
        {
            promise = null;
            _result = result;
        }

        internal UniTask(UniTaskPromise<T> promise)
        {
            this.promise = promise;
            _result = default;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;

            internal Awaiter(UniTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.promise == null || _task.promise.IsCompleted;

            public T GetResult()
            {
                if (_task.promise == null)
                    return _task._result;
                _task.promise.ThrowIfFaulted();
                return _task.promise.Result;
            }

            public void OnCompleted(Action continuation)
            {
                if (_task.promise == null)
                    continuation();
                else
                    _task.promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // Return type of fire-and-forget async methods; their exceptions are logged by the builder.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
