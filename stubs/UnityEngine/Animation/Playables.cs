// Stand-in for Unity's Playables API (UnityEngine.Playables, UnityEngine.Animations): graphs of playables whose
// local time advances each frame while the graph plays (time += Time.deltaTime * speed); nothing is animated.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3,
    }

    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }

    // The state behind a playable handle.
    internal sealed class PlayableNode
    {
        public PlayableGraphData graph;
        public double time;
        public double speed = 1.0;
        public PlayState state = PlayState.Playing;
        public float[] inputWeights = new float[0];
        public PlayableNode[] inputs = new PlayableNode[0];
        public AnimationClip clip;

        public void SetInputCount(int count)
        {
            Array.Resize(ref inputWeights, count);
            Array.Resize(ref inputs, count);
        }
    }

    internal sealed class PlayableGraphData
    {
        static readonly List<PlayableGraphData> s_Graphs = new List<PlayableGraphData>();

        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public string name;
        public bool playing;
        public DirectorUpdateMode mode = DirectorUpdateMode.GameTime;

        static PlayableGraphData()
        {
            UnityPlayer.OnUpdate += UpdateAll;
        }

        public static void Add(PlayableGraphData graph) => s_Graphs.Add(graph);
        public static void Remove(PlayableGraphData graph) => s_Graphs.Remove(graph);

        static void UpdateAll()
        {
            foreach (var graph in s_Graphs.ToArray())
            {
                if (!graph.playing || graph.mode == DirectorUpdateMode.Manual)
                    continue;
                // Every mode except UnscaledGameTime advances by Time.deltaTime here, so DSPClock
                // follows game time; Unity drives that mode from the audio DSP clock.
                graph.Evaluate(graph.mode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        public void Evaluate(float deltaTime)
        {
            foreach (var node in nodes)
                if (node.state == PlayState.Playing)
                    node.time += deltaTime * node.speed;
        }
    }

    public struct PlayableHandle
    {
        internal PlayableNode node;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct Playable : IPlayable
    {
        readonly PlayableHandle m_Handle;

        internal Playable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static Playable Null => default;

        public PlayableHandle GetHandle() => m_Handle;
    }

    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U playable) where U : struct, IPlayable => playable.GetHandle().node;
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable)?.time ?? 0.0;

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (node != null)
                node.time = value;
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (node != null)
                node.speed = value;
        }

        public static void Play<U>(this U playable) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (node != null)
                node.state = PlayState.Playing;
        }

        public static void Pause<U>(this U playable) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (node != null)
                node.state = PlayState.Paused;
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            Node(playable).inputWeights[inputIndex] = weight;
        }
    }

    public struct PlayableGraph
    {
        internal PlayableGraphData data;

        public static PlayableGraph Create() => Create(null);

        public static PlayableGraph Create(string name)
        {
            var data = new PlayableGraphData { name = name };
            PlayableGraphData.Add(data);
            return new PlayableGraph { data = data };
        }

        internal PlayableHandle CreateNode(int inputCount, AnimationClip clip)
        {
            var node = new PlayableNode { graph = data, clip = clip };
            node.SetInputCount(inputCount);
            data.nodes.Add(node);
            return new PlayableHandle { node = node };
        }

        public bool IsValid() => data != null;
        public void Play() => data.playing = true;
        public void Stop() => data.playing = false;
        public void Evaluate(float deltaTime = 0f) => data.Evaluate(deltaTime);
        public void SetTimeUpdateMode(DirectorUpdateMode value) => data.mode = value;

        /// <summary>
        /// The graph's data is kept, so IsValid still returns true afterwards; in Unity a destroyed
        /// graph is no longer valid.
        /// </summary>
        public void Destroy()
        {
            if (data == null)
                return;
            PlayableGraphData.Remove(data);
            foreach (var node in data.nodes)
                node.graph = null;
            data.nodes.Clear();
            data.playing = false;
        }

        /// <summary>
        /// sourceOutputPort is ignored and the result is always true; Unity's Connect returns false
        /// when the connection cannot be made.
        /// </summary>
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable
            where V : struct, IPlayable
        {
            var dst = destination.GetHandle().node;
            dst.inputs[destinationInputPort] = source.GetHandle().node;
            return true;
        }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        PlayableHandle m_Handle;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable { m_Handle = graph.CreateNode(0, clip) };
        }

        public PlayableHandle GetHandle() => m_Handle;
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        PlayableHandle m_Handle;

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new AnimationMixerPlayable { m_Handle = graph.CreateNode(inputCount, null) };
        }

        public PlayableHandle GetHandle() => m_Handle;
    }

    public struct AnimationPlayableOutput
    {
        Animator m_Target;
        PlayableHandle m_Source;

        /// <summary>
        /// The graph and name are ignored, so the output never joins the graph and the target
        /// Animator is never driven, unlike in Unity.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput { m_Target = target };
        }
        public void SetTarget(Animator value) => m_Target = value;
        public void SetSourcePlayable<V>(V value) where V : struct, IPlayable => m_Source = value.GetHandle();
    }
}
