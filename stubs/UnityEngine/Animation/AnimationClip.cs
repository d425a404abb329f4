// Stand-in for Unity's UnityEngine.AnimationClip and AnimationEvent: clip data (length, events); plays nothing.
using System;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        AnimationEvent[] m_Events = new AnimationEvent[0];

        /// <summary>
        /// Here length is settable and defaults to 1 second; in Unity it is read-only and comes
        /// from the clip's curves.
        /// </summary>
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
        public bool empty => length <= 0f;

        public AnimationEvent[] events
        {
            get => (AnimationEvent[])m_Events.Clone();
            set => m_Events = value != null ? (AnimationEvent[])value.Clone() : new AnimationEvent[0];
        }

        public void AddEvent(AnimationEvent evt)
        {
            Array.Resize(ref m_Events, m_Events.Length + 1);
            m_Events[m_Events.Length - 1] = evt;
            Array.Sort(m_Events, (a, b) => a.time.CompareTo(b.time));
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public string stringParameter = "";
        public int intParameter;
        public float floatParameter;
        public Object objectReferenceParameter;
    }
}
