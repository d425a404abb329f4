// Stand-in for the Input System's InputActionMap, InputActionAsset and the setup extensions.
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
        public bool enabled => actionList.Exists(a => a.enabled);

        public event Action<InputAction.CallbackContext> actionTriggered;

        internal void OnActionTriggered(InputAction.CallbackContext context) => actionTriggered?.Invoke(context);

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
        public bool enabled => maps.Exists(m => m.enabled);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (var map in maps)
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) || InputActionMap.IsId(map.id, nameOrId))
                    return map;
            if (throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return null;
        }

        internal InputActionMap Add(InputActionMap map)
        {
            map.asset = this;
            maps.Add(map);
            return map;
        }

        static string Empty(string text) => string.IsNullOrEmpty(text) ? null : text;

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actionList).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class InputActionSetupExtensions
    {
        /// <summary>
        /// Unlike the Input System, which throws on a null or empty name or on a map name the asset
        /// already has, this stub adds a map under any name.
        /// </summary>
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            return asset.Add(new InputActionMap(name));
        }

        /// <summary>
        /// Unlike the Input System's AddAction, which throws on an empty or duplicate action name
        /// or while the map is enabled, this stub only throws when the action already belongs to a
        /// map.
        /// </summary>
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            var action = map.Add(new InputAction(name, type, null, interactions, processors, expectedControlLayout));
            if (!string.IsNullOrEmpty(binding))
                action.AddBindingInternal(new InputBinding(binding, name, groups));
            return action;
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            action.AddBindingInternal(new InputBinding(composite, action.name, null, processors, interactions) { isComposite = true });
            return new CompositeSyntax(action);
        }

        /// <summary>
        /// This stub only holds the action and offers no methods, unlike the Input System's
        /// BindingSyntax, which edits a binding through calls such as WithPath and WithGroup.
        /// </summary>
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
