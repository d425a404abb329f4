// Stand-in only: reads animation data files under UnityPlayer.AssetsPath (clips and animator controllers; nothing is drawn).
//
// Clip lists: Addressables key K asked as IList<AnimationClip> answers the clips of Assets/K.json (none: an empty list),
// e.g. "UnitAnimations/Universal" -> Assets/UnitAnimations/Universal.json:
//   { "clips": [ { "name": "universal-attack", "length": 0.4, "loop": false,
//                  "events": [ { "time": 0.25, "intParameter": 0, "functionName": "" } ] }, ... ] }
//
// Animator controllers: a RuntimeAnimatorController whose name is K (a prefab field "runtimeAnimatorController": K)
// fills itself, when first read, from Assets/K.json (none: it stays empty), e.g. "Animators/Projectile":
//   { "parameters": [ { "name": "end", "type": "Trigger" } ],
//     "layers": [ { "name": "Base Layer", "defaultState": "fly",
//       "states": [ { "name": "fly", "tag": "", "speed": 1, "clip": { "name": "fly", "length": 1, "loop": true },
//                     "behaviours": [ "SMB_DestroyOnExit" ],
//                     "transitions": [ { "to": "end", "trigger": "end" }, { "to": "gone", "exitTime": 1 } ] } ] } ] }
//   "behaviours": StateMachineBehaviour classes by name. A transition leaves the state once its condition holds: its
//   trigger is set (the trigger is consumed), its bool parameter is true ("if") or false ("ifNot"), or the state's
//   normalized time reaches exitTime (with a condition too, both must hold); it is run by a behaviour added to the
//   state, through Animator.Play, so the new state starts on the next update.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class AnimationData
    {
        static readonly HashSet<RuntimeAnimatorController> filled = new HashSet<RuntimeAnimatorController>();

        static string FilePath(string key) => UnityPlayer.AssetFile(key);

        public static IList<AnimationClip> LoadClips(string key)
        {
            var list = new List<AnimationClip>();
            var path = FilePath(key);
            if (!File.Exists(path))
                return list;
            foreach (JObject c in (JArray)JObject.Parse(File.ReadAllText(path))["clips"] ?? new JArray())
                list.Add(ReadClip(c));
            return list;
        }

        static AnimationClip ReadClip(JObject c)
        {
            var clip = new AnimationClip { name = (string)c["name"], length = (float?)c["length"] ?? 1f, isLooping = (bool?)c["loop"] ?? false };
            if (c["events"] is JArray events)
                foreach (JObject e in events)
                    clip.AddEvent(new AnimationEvent { time = (float?)e["time"] ?? 0f, intParameter = (int?)e["intParameter"] ?? 0, functionName = (string)e["functionName"] ?? "" });
            return clip;
        }

        // Called by the controller before its layers or parameters are read.
        internal static void Fill(RuntimeAnimatorController controller)
        {
            if (controller.GetType() != typeof(RuntimeAnimatorController) || string.IsNullOrEmpty(controller.name) || !filled.Add(controller))
                return;
            var path = FilePath(controller.name);
            if (!File.Exists(path))
                return;
            var root = JObject.Parse(File.ReadAllText(path));
            foreach (JObject p in (JArray)root["parameters"] ?? new JArray())
                controller.parameters.Add(new AnimatorControllerParameter
                {
                    name = (string)p["name"],
                    type = Enum.Parse<AnimatorControllerParameterType>((string)p["type"] ?? "Trigger"),
                    defaultFloat = (float?)p["default"] ?? 0f,
                    defaultInt = (int?)p["default"] ?? 0,
                    defaultBool = p["default"]?.Type == JTokenType.Boolean && (bool)p["default"],
                });
            foreach (JObject l in (JArray)root["layers"] ?? new JArray())
            {
                var layer = new AnimatorControllerLayer { name = (string)l["name"] ?? "Base Layer", defaultState = (string)l["defaultState"] };
                foreach (JObject s in (JArray)l["states"] ?? new JArray())
                {
                    var state = new AnimatorControllerState { name = (string)s["name"], tag = (string)s["tag"] ?? "", speed = (float?)s["speed"] ?? 1f };
                    if (s["clip"] is JObject clip)
                        state.clip = ReadClip(clip);
                    foreach (var b in (JArray)s["behaviours"] ?? new JArray())
                        state.behaviours.Add((StateMachineBehaviour)ScriptableObject.CreateInstance(UnityPlayer.FindType((string)b)));
                    if (s["transitions"] is JArray transitions && transitions.Count > 0)
                    {
                        var run = ScriptableObject.CreateInstance<Transitions>();
                        foreach (JObject t in transitions)
                            run.list.Add(new Transition { to = (string)t["to"], trigger = (string)t["trigger"], ifTrue = (string)t["if"],
                                ifFalse = (string)t["ifNot"], exitTime = (float?)t["exitTime"] });
                        state.behaviours.Add(run);
                    }
                    layer.states.Add(state);
                }
                controller.layers.Add(layer);
            }
        }

        sealed class Transition
        {
            public string to, trigger, ifTrue, ifFalse;
            public float? exitTime;
        }

        sealed class Transitions : StateMachineBehaviour
        {
            public readonly List<Transition> list = new List<Transition>();

            public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                foreach (var t in list)
                {
                    bool go = (t.trigger == null || animator.GetBool(t.trigger)) && (t.ifTrue == null || animator.GetBool(t.ifTrue))
                        && (t.ifFalse == null || !animator.GetBool(t.ifFalse)) && (!t.exitTime.HasValue || stateInfo.normalizedTime >= t.exitTime.Value);
                    if (!go)
                        continue;
                    if (t.trigger != null)
                        animator.ResetTrigger(t.trigger);
                    animator.Play(t.to, layerIndex, 0f);
                    return;
                }
            }
        }
    }
}
