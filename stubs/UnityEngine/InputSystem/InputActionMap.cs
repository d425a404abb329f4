// Stand-in for the Input System's InputActionMap, InputActionAsset (with FromJson of the .inputactions format) and the setup extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList;
        public IReadOnlyList<InputBinding> bindings => actionList.SelectMany(a => a.bindingList).ToList();
        public bool enabled => actionList.Exists(a => a.enabled);

        public event Action<InputAction.CallbackContext> actionTriggered;

        internal void OnActionTriggered(InputAction.CallbackContext context) => actionTriggered?.Invoke(context);

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in map '{name}'");

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (var action in actionList)
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || IsId(action.id, actionNameOrId))
                    return action;
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return null;
        }

        internal static bool IsId(Guid id, string text) => Guid.TryParse(text?.Trim('{', '}'), out var parsed) && parsed == id;

        public void Enable()
        {
            foreach (var action in actionList)
                action.Enable();
        }

        public void Disable()
        {
            foreach (var action in actionList)
                action.Disable();
        }

        internal InputAction Add(InputAction action)
        {
            if (action.actionMap != null)
                throw new InvalidOperationException($"Action '{action}' already belongs to a map");
            action.actionMap = this;
            actionList.Add(action);
            return action;
        }

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => asset != null ? $"{asset.name}:{name}" : name;
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;
        public bool enabled => maps.Exists(m => m.enabled);

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (var map in maps)
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) || InputActionMap.IsId(map.id, nameOrId))
                    return map;
            if (throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return null;
        }

        // "Map/Action", an action name, or an action id.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                var action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
                if (action != null)
                    return action;
            }
            else
            {
                foreach (var map in maps)
                {
                    var action = map.FindAction(actionNameOrId);
                    if (action != null)
                        return action;
                }
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return null;
        }

        public void Enable()
        {
            foreach (var map in maps)
                map.Enable();
        }

        public void Disable()
        {
            foreach (var map in maps)
                map.Disable();
        }

        internal InputActionMap Add(InputActionMap map)
        {
            map.asset = this;
            maps.Add(map);
            return map;
        }

        public static InputActionAsset FromJson(string json)
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }

        // The .inputactions format: { name, maps: [ { name, id, actions: [ { name, type, id, expectedControlType,
        // interactions, processors } ], bindings: [ { name, path, interactions, processors, groups, action,
        // isComposite, isPartOfComposite } ] } ] }.
        public void LoadFromJson(string json)
        {
            var root = JObject.Parse(json);
            name = (string)root["name"] ?? name;
            foreach (JObject mapJson in (JArray)root["maps"] ?? new JArray())
            {
                var map = Add(new InputActionMap((string)mapJson["name"]));
                if (Guid.TryParse((string)mapJson["id"], out var mapId))
                    map.id = mapId;
                foreach (JObject actionJson in (JArray)mapJson["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)actionJson["type"], true, out InputActionType type);
                    var action = map.Add(new InputAction((string)actionJson["name"], type, null, Empty((string)actionJson["interactions"]), Empty((string)actionJson["processors"]), Empty((string)actionJson["expectedControlType"])));
                    if (Guid.TryParse((string)actionJson["id"], out var actionId))
                        action.id = actionId;
                }
                foreach (JObject bindingJson in (JArray)mapJson["bindings"] ?? new JArray())
                {
                    string actionName = (string)bindingJson["action"];
                    var action = map.FindAction(actionName);
                    if (action == null)
                        continue;
                    action.AddBindingInternal(new InputBinding((string)bindingJson["path"], action.name, Empty((string)bindingJson["groups"]), Empty((string)bindingJson["processors"]), Empty((string)bindingJson["interactions"]), Empty((string)bindingJson["name"]))
                    {
                        isComposite = (bool?)bindingJson["isComposite"] ?? false,
                        isPartOfComposite = (bool?)bindingJson["isPartOfComposite"] ?? false
                    });
                }
            }
        }

        static string Empty(string text) => string.IsNullOrEmpty(text) ? null : text;

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actionList).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            return asset.Add(new InputActionMap(name));
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            var action = map.Add(new InputAction(name, type, null, interactions, processors, expectedControlLayout));
            if (!string.IsNullOrEmpty(binding))
                action.AddBindingInternal(new InputBinding(binding, name, groups));
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            action.AddBindingInternal(new InputBinding(path, action.name, groups, processors, interactions));
            return new BindingSyntax(action);
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            action.AddBindingInternal(new InputBinding(composite, action.name, null, processors, interactions) { isComposite = true });
            return new CompositeSyntax(action);
        }

        public struct BindingSyntax
        {
            readonly InputAction action;

            internal BindingSyntax(InputAction action)
            {
                this.action = action;
            }
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;

            internal CompositeSyntax(InputAction action)
            {
                this.action = action;
            }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                action.AddBindingInternal(new InputBinding(binding, action.name, groups, processors, null, name) { isPartOfComposite = true });
                return this;
            }
        }
    }
}
