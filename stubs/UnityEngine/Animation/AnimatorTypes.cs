// Stand-in for Unity's animator value types: AnimatorStateInfo, AnimatorControllerParameter(Type).
namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;

        public int nameHash => Animator.StringToHash(name);
    }

    /// <summary>
    /// This struct exposes fewer members than Unity's: it has no fullPathHash, tagHash,
    /// speedMultiplier or IsTag, though their values are stored.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal int m_ShortNameHash;
        internal int m_FullPathHash;
        internal int m_TagHash;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal float m_SpeedMultiplier;
        internal bool m_Loop;

        public int shortNameHash => m_ShortNameHash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_ShortNameHash || hash == m_FullPathHash;
        }
    }
}
