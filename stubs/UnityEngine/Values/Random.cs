// Stand-in for Unity's UnityEngine.Random: a seedable xorshift128 generator (seeded 0 at start, so runs repeat).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s_State = Seeded(0);

        static State Seeded(int seed)
        {
            var st = new State();
            st.s0 = (uint)seed;
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }

        public static State state
        {
            get => s_State;
            set => s_State = value;
        }

        public static void InitState(int seed) => s_State = Seeded(seed);

        static uint NextUInt()
        {
            uint t = s_State.s0;
            t ^= t << 11;
            t ^= t >> 8;
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t;
            return s_State.s3;
        }

        // In [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + NextUInt() % (uint)((long)maxExclusive - minInclusive));
            return (int)(minInclusive - NextUInt() % (uint)((long)minInclusive - maxExclusive));
        }
    }
}
