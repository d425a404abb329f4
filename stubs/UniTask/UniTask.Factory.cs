// Stand-in for UniTask's static factory: Yield, Delay, WhenAll, CompletedTask, FromResult, all resumed from the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            var promise = new UniTaskPromise();
            PlayerLoopHelper.Add(timing, () =>
            {
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        /// <summary>
        /// A negative delay completes on the first tick in this stub, where UniTask throws
        /// ArgumentOutOfRangeException. A token that is already cancelled is only noticed on that
        /// tick, where UniTask hands back a canceled task at once.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise();
            float seconds = millisecondsDelay / 1000f;
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            PlayerLoopHelper.Add(delayTiming, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetException(new OperationCanceledException(cancellationToken));
                    return false;
                }
                float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
                if (now - start < seconds)
                    return true;
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAllCore(tasks.ToArray());

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => WhenAllCore(tasks.ToArray());

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => WhenAllCore(tasks.ToArray());

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => WhenAllCore(tasks.ToArray());

        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2)
        {
            return (await task1, await task2);
        }

        // Every task is already running, so awaiting them in order ends when the last one ends.
        private static async UniTask WhenAllCore(UniTask[] tasks)
        {
            foreach (UniTask task in tasks)
                await task;
        }

        private static async UniTask<T[]> WhenAllCore<T>(UniTask<T>[] tasks)
        {
            var results = new T[tasks.Length];
            for (int i = 0; i < tasks.Length; i++)
                results[i] = await tasks[i];
            return results;
        }
    }
}
