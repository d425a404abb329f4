// Stand-in for UniTask's PlayerLoopTiming and player-loop runner: waits are polled from the stand-in's frame loop (UnityPlayer events).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        FixedUpdate,
        Update,
        PreLateUpdate,
        PostLateUpdate,
        LastPostLateUpdate
    }

    internal static class PlayerLoopHelper
    {
        private struct Item
        {
            public int DueFrame;
            public Func<bool> KeepWaiting;
        }

        // Phases: 0 = UnityPlayer.OnUpdate, 1 = OnLateUpdate, 2 = OnEndOfFrame.
        private static readonly List<Item>[] _queues = { new List<Item>(), new List<Item>(), new List<Item>() };
        private static readonly int[] _lastRunFrame = { -1, -1, -1 };

        static PlayerLoopHelper()
        {
            UnityPlayer.OnUpdate += () => Run(0);
            UnityPlayer.OnLateUpdate += () => Run(1);
            UnityPlayer.OnEndOfFrame += () => Run(2);
            UnityPlayer.OnReset += DropAll;
        }

        private static int Phase(PlayerLoopTiming timing)
        {
            switch (timing)
            {
                case PlayerLoopTiming.PreLateUpdate:
                    return 1;
                case PlayerLoopTiming.PostLateUpdate:
                case PlayerLoopTiming.LastPostLateUpdate:
                    return 2;
                default:
                    return 0;
            }
        }

        // keepWaiting is called once a frame at the timing's phase until it returns false. Update
        // and FixedUpdate waits start on the next frame; later phases run this frame if not passed yet.
        public static void Add(PlayerLoopTiming timing, Func<bool> keepWaiting)
        {
            int phase = Phase(timing);
            int frame = Time.frameCount;
            int due = phase == 0 || _lastRunFrame[phase] == frame ? frame + 1 : frame;
            _queues[phase].Add(new Item { DueFrame = due, KeepWaiting = keepWaiting });
        }

        // UnityPlayer.Reset(): waits of the old run never resume.
        private static void DropAll()
        {
            foreach (List<Item> queue in _queues)
                queue.Clear();
            for (int i = 0; i < _lastRunFrame.Length; i++)
                _lastRunFrame[i] = -1;
        }

        private static void Run(int phase)
        {
            int frame = Time.frameCount;
            List<Item> queue = _queues[phase];
            _lastRunFrame[phase] = frame;
            int count = queue.Count;
            int kept = 0;
            for (int i = 0; i < count; i++)
            {
                Item item = queue[i];
                bool keep = true;
                if (frame >= item.DueFrame)
                {
                    try
                    {
                        keep = item.KeepWaiting();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        keep = false;
                    }
                }
                if (keep)
                    queue[kept++] = item;
            }
            // Items added while running wait for the next run.
            for (int i = count; i < queue.Count; i++)
                queue[kept++] = queue[i];
            queue.RemoveRange(kept, queue.Count - kept);
        }
    }
}
