// Stand-in for Addressables' UnityEngine.ResourceManagement.AsyncOperations: handles of operations that complete on a later frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    // The operation behind a handle; its work runs from UnityPlayer.OnUpdate of the frame after the request.
    internal abstract class ResourceOperation
    {
        public bool IsDone;
        public AsyncOperationStatus Status;
        public Exception OperationException;
        public string DebugName;
        internal Action<AsyncOperationHandle> completedTypeless;
        TaskCompletionSource<object> typelessTask;

        public abstract object ResultObject { get; }
        public abstract void Execute();

        public Task<object> TypelessTask
        {
            get
            {
                if (typelessTask == null)
                {
                    typelessTask = new TaskCompletionSource<object>();
                    if (IsDone)
                        SetTypelessTask();
                }
                return typelessTask.Task;
            }
        }

        protected void SetTypelessTask()
        {
            if (typelessTask == null)
                return;
            if (Status == AsyncOperationStatus.Failed)
                typelessTask.TrySetException(OperationException);
            else
                typelessTask.TrySetResult(ResultObject);
        }

        public void WaitForCompletion()
        {
            if (!IsDone)
            {
                ResourceOperationQueue.Remove(this);
                Execute();
            }
        }
    }

    internal sealed class ResourceOperation<T> : ResourceOperation
    {
        readonly Func<T> work;
        public T Result;
        internal Action<AsyncOperationHandle<T>> completed;
        TaskCompletionSource<T> task;

        public ResourceOperation(string debugName, Func<T> work)
        {
            DebugName = debugName;
            this.work = work;
        }

        public override object ResultObject => Result;

        public Task<T> Task
        {
            get
            {
                if (task == null)
                {
                    task = new TaskCompletionSource<T>();
                    if (IsDone)
                        SetTask();
                }
                return task.Task;
            }
        }

        public override void Execute()
        {
            T result;
            try
            {
                result = work();
            }
            catch (Exception e)
            {
                Debug.LogError($"Addressables: {DebugName} failed: {e.Message}");
                Complete(default, false, e);
                return;
            }
            Complete(result, true, null);
        }

        public void Complete(T result, bool success, Exception exception)
        {
            Result = result;
            Status = success ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            OperationException = exception;
            IsDone = true;
            SetTask();
            SetTypelessTask();
            var handle = new AsyncOperationHandle<T>(this);
            var generic = completed;
            var typeless = completedTypeless;
            completed = null;
            completedTypeless = null;
            generic?.Invoke(handle);
            typeless?.Invoke(handle);
        }

        void SetTask()
        {
            if (task == null)
                return;
            if (Status == AsyncOperationStatus.Failed)
                task.TrySetException(OperationException);
            else
                task.TrySetResult(Result);
        }
    }

    // A request is run from UnityPlayer.OnUpdate of the next frame (Time.frameCount moved on), on the main thread.
    internal static class ResourceOperationQueue
    {
        static readonly List<(int frame, ResourceOperation op)> pending = new List<(int, ResourceOperation)>();

        static ResourceOperationQueue()
        {
            UnityPlayer.OnUpdate += Tick;
            // UnityPlayer.Reset(): the old run's requests are dropped, as its web requests are.
            UnityPlayer.OnReset += pending.Clear;
        }

        public static void Add(ResourceOperation op)
        {
            pending.Add((Time.frameCount, op));
        }

        public static void Remove(ResourceOperation op)
        {
            pending.RemoveAll(p => p.op == op);
        }

        static void Tick()
        {
            var due = new List<ResourceOperation>();
            pending.RemoveAll(p =>
            {
                if (p.frame == Time.frameCount)
                    return false;
                due.Add(p.op);
                return true;
            });
            foreach (var op in due)
            {
                if (op.IsDone)
                    continue;
                try
                {
                    op.Execute();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public struct AsyncOperationHandle<TObject> : IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly ResourceOperation<TObject> op;

        internal AsyncOperationHandle(ResourceOperation<TObject> op)
        {
            this.op = op;
        }

        internal static AsyncOperationHandle<TObject> Start(string debugName, Func<TObject> work)
        {
            var op = new ResourceOperation<TObject>(debugName, work);
            ResourceOperationQueue.Add(op);
            return new AsyncOperationHandle<TObject>(op);
        }

        internal static AsyncOperationHandle<TObject> FromResult(TObject result)
        {
            var op = new ResourceOperation<TObject>(null, null);
            op.Complete(result, true, null);
            return new AsyncOperationHandle<TObject>(op);
        }
        /// <summary>
        /// On a default handle these give None, default and null in this stub, where Addressables
        /// throws for an invalid handle.
        /// </summary>
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public TObject Result => op != null ? op.Result : default;
        public Exception OperationException => op?.OperationException;
        public string DebugName => op?.DebugName;
        public Task<TObject> Task => op.Task;

        // A handler added after completion runs at once.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                // Addressables does not call a handler added to a finished operation at once, but
                // defers the call to a later update.
                if (op.IsDone)
                    value(this);
                else
                    op.completed += value;
            }
            remove
            {
                op.completed -= value;
            }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);

        public bool Equals(AsyncOperationHandle<TObject> other) => op == other.op;
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> other && Equals(other);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;
    }

    public struct AsyncOperationHandle : IEquatable<AsyncOperationHandle>
    {
        internal readonly ResourceOperation op;

        internal AsyncOperationHandle(ResourceOperation op)
        {
            this.op = op;
        }

        public bool IsValid() => op != null;
        public bool IsDone => op != null && op.IsDone;
        /// <summary>
        /// Result and OperationException give null on a default handle in this stub, where
        /// Addressables throws for an invalid handle.
        /// </summary>
        public object Result => op?.ResultObject;
        public Exception OperationException => op?.OperationException;
        public Task<object> Task => op.TypelessTask;

        // A handler added after completion runs at once.
        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                // As with the typed handle, Addressables defers this call to a later update
                // instead of making it at once.
                if (op.IsDone)
                    value(this);
                else
                    op.completedTypeless += value;
            }
            remove
            {
                op.completedTypeless -= value;
            }
        }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>((ResourceOperation<T>)op);

        public bool Equals(AsyncOperationHandle other) => op == other.op;
        public override bool Equals(object obj) => obj is AsyncOperationHandle other && Equals(other);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;
    }
}
