// Stand-in for Unity's UnityEngine.Animator: keeps parameters and, per layer, the state last played with its
// normalized time advancing each frame (Time.deltaTime * speed over the clip length, 1 s without a clip);
// calls the states' StateMachineBehaviours (its own copies of them, as Unity makes per Animator) on enter, update and exit;
// before its first update it reports the default state, and after it was disabled it starts again from it (its object
// deactivated: its parameters back to their defaults too);
// fires the events of a state's clip whose time the advance passes (each loop of a looping clip) on the MonoBehaviours of
// the animator's object, by function name with the event's parameter. Transitions are not run here.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Per-layer state tracking: everything about the current state lives here.
        class LayerState
        {
            public int index;
            public string name = "Base Layer";
            public float weight = 1f;
            public bool hasState;
            public int shortNameHash;
            public AnimatorControllerState data;
            public float normalizedTime;
            public bool hasPending;
            public int pendingHash;
            public float pendingTime;
        }

        static readonly Dictionary<int, string> s_HashNames = new Dictionary<int, string>();

        RuntimeAnimatorController m_Controller;
        // Runtime state: not copied by Instantiate (readonly / NonSerialized), so a clone starts fresh.
        readonly List<LayerState> m_Layers = new List<LayerState>();
        readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        // This animator's own copies of the states' behaviours (Unity gives each Animator its instances).
        readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> m_Behaviours = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
        [NonSerialized] bool m_Declared;
        [NonSerialized] bool m_Initialized;
        [NonSerialized] int m_LastUpdateFrame = -1;

        public float speed = 1f;
        public bool keepAnimatorStateOnDisable;

        static Animator()
        {
            UnityPlayer.OnUpdate += UpdateAll;
        }

        // Every animator on an active object advances once a frame, after the scripts' Update.
        static void UpdateAll()
        {
            foreach (var animator in FindObjectsOfType<Animator>())
                if (animator.isActiveAndEnabled)
                    animator.Update(Time.deltaTime);
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = (int)~crc;
            s_HashNames[hash] = name;
            return hash;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        public int layerCount
        {
            get
            {
                Init();
                return m_Layers.Count;
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                Init();
                return m_Parameters.ToArray();
            }
        }

        // Back to the controller's defaults: parameters reset, layers without a state until the next update.
        public void Rebind()
        {
            m_Initialized = false;
            m_Layers.Clear();
            m_Values.Clear();
            m_Parameters.Clear();
        }

        void Init()
        {
            if (m_Initialized)
                return;
            m_Initialized = true;
            var layers = m_Controller?.Layers;
            int count = layers != null && layers.Count > 0 ? layers.Count : 1;
            for (int i = 0; i < count; i++)
            {
                var ls = new LayerState { index = i };
                if (layers != null && i < layers.Count)
                {
                    ls.name = layers[i].name;
                    ls.weight = i == 0 ? 1f : layers[i].defaultWeight;
                }
                m_Layers.Add(ls);
            }
            var declared = m_Controller?.Parameters;
            m_Declared = declared != null && declared.Count > 0;
            if (m_Declared)
            {
                foreach (var p in declared)
                {
                    m_Parameters.Add(p);
                    m_Values[p.nameHash] = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                        : p.type == AnimatorControllerParameterType.Int ? p.defaultInt
                        : p.defaultBool ? 1f : 0f;
                }
            }
        }

        List<StateMachineBehaviour> Behaviours(AnimatorControllerState state)
        {
            var list = new List<StateMachineBehaviour>(state.behaviours.Count);
            foreach (var b in state.behaviours)
            {
                if (!m_Behaviours.TryGetValue(b, out var own))
                    m_Behaviours[b] = own = (StateMachineBehaviour)ObjectCloner.MemberwiseCloneMethod.Invoke(b, null);
                list.Add(own);
            }
            return list;
        }

        AnimatorControllerLayer LayerData(int layer)
        {
            var layers = m_Controller?.Layers;
            return layers != null && layer >= 0 && layer < layers.Count ? layers[layer] : null;
        }

        // ---- parameters ----

        bool Knows(int hash, AnimatorControllerParameterType type)
        {
            Init();
            foreach (var p in m_Parameters)
                if (p.nameHash == hash)
                    return true;
            if (m_Declared)
                return false;
            // Without declared parameters, a parameter exists once it is set.
            s_HashNames.TryGetValue(hash, out string name);
            m_Parameters.Add(new AnimatorControllerParameter { name = name ?? hash.ToString(), type = type });
            return true;
        }

        void Set(int hash, AnimatorControllerParameterType type, float value)
        {
            if (Knows(hash, type))
                m_Values[hash] = value;
        }

        float Get(int hash)
        {
            Init();
            return m_Values.TryGetValue(hash, out float v) ? v : 0f;
        }

        public void SetFloat(string name, float value) => Set(StringToHash(name), AnimatorControllerParameterType.Float, value);
        public float GetFloat(string name) => Get(StringToHash(name));
        public void SetInteger(string name, int value) => Set(StringToHash(name), AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => (int)Get(StringToHash(name));
        public void SetBool(string name, bool value) => Set(StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
        public void SetTrigger(string name) => Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 1f);
        public void ResetTrigger(string name) => Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 0f);

        // ---- states ----

        // Takes effect at the next update, as in Unity. A negative-infinity time keeps the time when the state is already playing.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Init();
            if (layer < 0)
            {
                layer = 0;
                for (int i = 0; i < m_Layers.Count; i++)
                    if (LayerData(i)?.FindState(stateNameHash) != null)
                    {
                        layer = i;
                        break;
                    }
            }
            if (layer >= m_Layers.Count)
                return;
            var ls = m_Layers[layer];
            ls.hasPending = true;
            ls.pendingHash = stateNameHash;
            ls.pendingTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Init();
            if (layerIndex < 0 || layerIndex >= m_Layers.Count)
                return default;
            var ls = m_Layers[layerIndex];
            // Before its first update the animator already stands in its default state, as Unity's does once enabled.
            var def = ls.hasState ? null : LayerData(layerIndex)?.DefaultState;
            if (def != null)
                return StateInfo(new LayerState { index = ls.index, name = ls.name, hasState = true, shortNameHash = def.nameHash, data = def });
            return StateInfo(ls);
        }

        float StateLength(LayerState ls)
        {
            var clip = ls.data != null ? m_Controller?.ResolveClip(ls.data.clip) : null;
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }

        AnimatorStateInfo StateInfo(LayerState ls)
        {
            if (!ls.hasState)
                return default;
            var clip = ls.data != null ? m_Controller?.ResolveClip(ls.data.clip) : null;
            s_HashNames.TryGetValue(ls.shortNameHash, out string name);
            return new AnimatorStateInfo
            {
                m_ShortNameHash = ls.shortNameHash,
                m_FullPathHash = name != null ? StringToHash(ls.name + "." + name) : ls.shortNameHash,
                m_TagHash = ls.data != null ? StringToHash(ls.data.tag) : 0,
                m_NormalizedTime = ls.normalizedTime,
                m_Length = StateLength(ls),
                m_Speed = ls.data != null ? ls.data.speed : 1f,
                m_SpeedMultiplier = 1f,
                m_Loop = clip != null && clip.isLooping,
            };
        }

        void Enter(LayerState ls, int hash, float normalizedTime)
        {
            if (ls.hasState && ls.data != null)
            {
                var exitInfo = StateInfo(ls);
                foreach (var b in Behaviours(ls.data))
                    b.OnStateExit(this, exitInfo, ls.index);
            }
            ls.hasState = true;
            ls.shortNameHash = hash;
            ls.data = LayerData(ls.index)?.FindState(hash);
            if (ls.data != null)
                ls.shortNameHash = ls.data.nameHash;
            ls.normalizedTime = normalizedTime;
            if (ls.data != null)
            {
                var enterInfo = StateInfo(ls);
                foreach (var b in Behaviours(ls.data))
                    b.OnStateEnter(this, enterInfo, ls.index);
            }
        }

        // Events at normalized times in [from, to): once for a clip that does not loop, each loop for one that does.
        void FireEvents(LayerState ls, float from, float to)
        {
            var clip = ls.data != null ? m_Controller?.ResolveClip(ls.data.clip) : null;
            if (clip == null || to <= from)
                return;
            foreach (var e in clip.events)
            {
                float at = e.time / StateLength(ls);
                for (float loop = Mathf.Floor(from); loop < to && (loop < 1f || clip.isLooping); loop++)
                    if (loop + at >= from && loop + at < to)
                        SendEvent(e);
            }
        }

        void SendEvent(AnimationEvent e)
        {
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                var method = behaviour.GetType().GetMethod(e.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (method == null)
                    continue;
                var ps = method.GetParameters();
                object arg = ps.Length == 0 ? null : ps[0].ParameterType == typeof(int) ? e.intParameter : ps[0].ParameterType == typeof(float) ? e.floatParameter
                    : ps[0].ParameterType == typeof(string) ? e.stringParameter : ps[0].ParameterType == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter;
                method.Invoke(behaviour, ps.Length == 0 ? null : new[] { arg });
            }
        }

        // Advances every layer by deltaTime: pending Play first, else the default state on the first update.
        public void Update(float deltaTime)
        {
            Init();
            // Missed frames mean the animator was disabled meanwhile: as in Unity (unless told to keep its state), it
            // starts again from its default state; a Play asked since it came back still applies.
            if (m_LastUpdateFrame >= 0 && m_LastUpdateFrame < Time.frameCount - 1 && !keepAnimatorStateOnDisable)
                foreach (var layer in m_Layers)
                    layer.hasState = false;
            m_LastUpdateFrame = Time.frameCount;
            for (int i = 0; i < m_Layers.Count; i++)
            {
                var ls = m_Layers[i];
                if (ls.hasPending)
                {
                    ls.hasPending = false;
                    bool time = !float.IsNegativeInfinity(ls.pendingTime);
                    if (ls.hasState && ls.pendingHash == ls.shortNameHash)
                    {
                        if (time)
                            ls.normalizedTime = ls.pendingTime;
                    }
                    else
                    {
                        Enter(ls, ls.pendingHash, time ? ls.pendingTime : 0f);
                    }
                }
                else if (!ls.hasState)
                {
                    var def = LayerData(ls.index)?.DefaultState;
                    if (def != null)
                        Enter(ls, def.nameHash, 0f);
                }
                else
                {
                    float stateSpeed = ls.data != null ? ls.data.speed : 1f;
                    float from = ls.normalizedTime;
                    ls.normalizedTime += deltaTime * speed * stateSpeed / StateLength(ls);
                    FireEvents(ls, from, ls.normalizedTime);
                }
                if (ls.hasState && ls.data != null && ls.data.behaviours.Count > 0)
                {
                    var info = StateInfo(ls);
                    foreach (var b in Behaviours(ls.data))
                        b.OnStateUpdate(this, info, ls.index);
                }
            }
        }
    }
}
