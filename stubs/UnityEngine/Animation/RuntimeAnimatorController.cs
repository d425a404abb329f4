// Stand-in for Unity's UnityEngine.RuntimeAnimatorController and AnimatorOverrideController: the controller's
// layers, states and parameters as data (filled from controller data files); the Animator stand-in runs them.
using System.Collections.Generic;

namespace UnityEngine
{
    // Stand-in only: one state of a controller layer.
    public class AnimatorControllerState
    {
        public string name = "";
        public string tag = "";
        public AnimationClip clip;
        public float speed = 1f;
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        public int nameHash => Animator.StringToHash(name);
    }

    // Stand-in only: one layer of a controller; the first state is the default unless defaultState names another.
    public class AnimatorControllerLayer
    {
        public string name = "Base Layer";
        public string defaultState;
        public float defaultWeight = 1f;
        public readonly List<AnimatorControllerState> states = new List<AnimatorControllerState>();

        public AnimatorControllerState FindState(int hash)
        {
            foreach (var state in states)
                if (state.nameHash == hash || Animator.StringToHash(name + "." + state.name) == hash)
                    return state;
            return null;
        }

        public AnimatorControllerState DefaultState => defaultState != null ? FindState(Animator.StringToHash(defaultState)) : states.Count > 0 ? states[0] : null;
    }

    public class RuntimeAnimatorController : Object
    {
        // Stand-in only: the controller's data.
        public readonly List<AnimatorControllerLayer> layers = new List<AnimatorControllerLayer>();
        public readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();

        // Filled from a data file named by the controller's name when first read (AnimationData.cs).
        internal virtual List<AnimatorControllerLayer> Layers { get { AnimationData.Fill(this); return layers; } }
        internal virtual List<AnimatorControllerParameter> Parameters { get { AnimationData.Fill(this); return parameters; } }

        // The clip a state plays (an override controller swaps it).
        internal virtual AnimationClip ResolveClip(AnimationClip clip) => clip;

        public AnimationClip[] animationClips
        {
            get
            {
                var clips = new List<AnimationClip>();
                foreach (var layer in Layers)
                    foreach (var state in layer.states)
                    {
                        var clip = ResolveClip(state.clip);
                        if (clip != null && !clips.Contains(clip))
                            clips.Add(clip);
                    }
                return clips.ToArray();
            }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        internal override List<AnimatorControllerLayer> Layers => runtimeAnimatorController != null ? runtimeAnimatorController.Layers : layers;
        internal override List<AnimatorControllerParameter> Parameters => runtimeAnimatorController != null ? runtimeAnimatorController.Parameters : parameters;

        internal override AnimationClip ResolveClip(AnimationClip clip)
        {
            if (runtimeAnimatorController != null)
                clip = runtimeAnimatorController.ResolveClip(clip);
            if (clip != null && m_Overrides.TryGetValue(clip.name, out var replacement) && replacement != null)
                return replacement;
            return clip;
        }

        // By the name of an original clip of the controller.
        public AnimationClip this[string name]
        {
            get => m_Overrides.TryGetValue(name, out var clip) ? clip : null;
            set => m_Overrides[name] = value;
        }
    }
}
