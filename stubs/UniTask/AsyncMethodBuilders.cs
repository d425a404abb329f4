// Stand-in for UniTask's async method builders, so that async UniTask / UniTask<T> / UniTaskVoid methods compile and run.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// This stub gives each suspended call a new promise holding its boxed state machine, whereas
    /// UniTask copies the state machine into a pooled runner object that is reused once the task
    /// completes.
    /// </summary>
    internal static class StateMachineRunner
    {
        // The first suspension makes the builder's promise and boxes the state machine once; the
        // promise (shared by the stack copy and the box) keeps the box's MoveNext for every later await.
        public static Action Get<TPromise, TStateMachine>(ref TPromise promise, ref TStateMachine stateMachine)
            where TPromise : UniTaskPromise, new() where TStateMachine : IAsyncStateMachine
        {
            if (promise == null)
                promise = new TPromise();
            if (promise.MoveNext == null)
            {
                IAsyncStateMachine box = stateMachine;
                promise.MoveNext = box.MoveNext;
            }
            return promise.MoveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskPromise _promise;

        public static AsyncUniTaskMethodBuilder Create() => default;

        // A method that finished without suspending gives a completed task (no promise).
        public UniTask Task => new UniTask(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            _promise?.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            if (_promise == null)
                _promise = new UniTaskPromise();
            _promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineRunner.Get(ref _promise, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineRunner.Get(ref _promise, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private UniTaskPromise<T> _promise;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => _promise != null ? new UniTask<T>(_promise) : new UniTask<T>(_result);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise == null)
                _result = result;
            else
                _promise.TrySetResult(result);
        }

        public void SetException(Exception exception)
        {
            if (_promise == null)
                _promise = new UniTaskPromise<T>();
            _promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineRunner.Get(ref _promise, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineRunner.Get(ref _promise, ref stateMachine));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        // Holds only the boxed state machine's MoveNext.
        private UniTaskPromise _runner;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        /// <summary>
        /// Here the exception goes straight to Debug.LogException, with cancellations dropped,
        /// whereas UniTask hands it to UniTaskScheduler, which raises UnobservedTaskException and
        /// logs only when no handler is set.
        /// </summary>
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException))
                Debug.LogException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineRunner.Get(ref _runner, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineRunner.Get(ref _runner, ref stateMachine));
        }
    }
}
