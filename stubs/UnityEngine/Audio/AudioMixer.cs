// Stand-in for Unity's UnityEngine.Audio.AudioMixer and AudioMixerGroup: keep exposed parameters; mix nothing.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
