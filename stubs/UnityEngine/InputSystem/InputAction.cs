// Stand-in for the Input System's InputAction: bindings to control paths, phases and started/performed/canceled callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public struct InputBinding
    {
        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
            id = Guid.NewGuid();
        }

        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public Guid id { get; set; }

        public override string ToString() => isPartOfComposite ? $"{action}:{name}={effectivePath}" : $"{action}:{effectivePath}";
    }

    // Interactions understood: none (started+performed on actuation, canceled on release), Press(behavior=0|1|2),
    // Hold(duration=0.4), Tap(duration=0.2). Composites: 2DVector (up/down/left/right, mode), 1DAxis
    // (negative/positive), ButtonWithOneModifier/OneModifier (modifier + button/binding).
    public sealed class InputAction
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        List<BindingGroup> groups;
        bool actuated;
        object lastValue;
        int pressedUpdate = -1;
        int releasedUpdate = -1;
        int performedUpdate = -1;
        double startTime;
        Interaction interaction;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
            // Processors are only stored here, on the action and on its bindings; the Input System
            // applies them (such as scale or invert) to the values it reads.
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            if (!string.IsNullOrEmpty(binding))
                AddBindingInternal(new InputBinding(binding, name));
        }

        public string name { get; }
        public InputActionType type { get; }
        public string interactions { get; }
        public string processors { get; }
        public string expectedControlType { get; set; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; }
        public InputControl activeControl { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            // Nothing already held at enable is looked at here, so the action reacts only to the
            // next change; the Input System runs an initial state check for Value actions and
            // fires them at once.
            actuated = false;
            lastValue = null;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
                return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                Fire(InputActionPhase.Canceled, activeControl);
            enabled = false;
            phase = InputActionPhase.Disabled;
            actuated = false;
            InputSystem.enabledActions.Remove(this);
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value = Evaluate(out float magnitude, out _);
            if (magnitude == 0)
                return default;
            if (value is TValue result)
                return result;
            // Reading bool or float from an action of another value type gives its magnitude here;
            // the Input System throws an InvalidOperationException for such a mismatch.
            if (typeof(TValue) == typeof(bool))
                return (TValue)(object)(magnitude >= ButtonControl.pressPoint);
            if (typeof(TValue) == typeof(float))
                return (TValue)(object)magnitude;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}' (value type {value.GetType().Name})");
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        internal void AddBindingInternal(InputBinding binding)
        {
            if (binding.action == null)
                binding.action = name;
            bindingList.Add(binding);
            groups = null;
        }

        // The bindings resolved to the present devices' controls, a composite with its parts as one group.
        List<BindingGroup> Groups
        {
            get
            {
                // The resolved controls are cached until a binding is added, so devices added
                // later are not bound; the Input System re-resolves bindings when devices come or
                // go.
                if (groups != null)
                    return groups;
                groups = new List<BindingGroup>();
                BindingGroup composite = null;
                foreach (var binding in bindingList)
                {
                    if (binding.isComposite)
                    {
                        composite = new BindingGroup(binding.effectivePath);
                        groups.Add(composite);
                        continue;
                    }
                    if (binding.isPartOfComposite && composite != null)
                    {
                        foreach (var control in ResolvePath(binding.effectivePath))
                            composite.parts.Add((binding.name?.ToLowerInvariant(), control));
                        continue;
                    }
                    composite = null;
                    foreach (var control in ResolvePath(binding.effectivePath))
                    {
                        var group = new BindingGroup(null);
                        group.parts.Add((null, control));
                        groups.Add(group);
                    }
                }
                return groups;
            }
        }

        Interaction CurrentInteraction
        {
            get
            {
                if (interaction == null)
                {
                    string text = interactions;
                    if (string.IsNullOrEmpty(text))
                        foreach (var binding in bindingList)
                            if (!string.IsNullOrEmpty(binding.interactions))
                            {
                                text = binding.interactions;
                                break;
                            }
                    // Only the action's interaction, or failing that the first one found on a
                    // binding, applies to all bindings; the Input System gives each binding its
                    // own interactions.
                    interaction = Interaction.Parse(text);
                }
                return interaction;
            }
        }

        internal void OnControlChanged(InputControl control)
        {
            foreach (var group in Groups)
                foreach (var part in group.parts)
                    if (part.control == control)
                    {
                        Process(control);
                        return;
                    }
        }

        void Process(InputControl trigger)
        {
            object value = Evaluate(out float magnitude, out InputControl control);
            bool nowActuated = type == InputActionType.Button ? magnitude >= ButtonControl.pressPoint : magnitude > 0;
            bool wasActuated = actuated;
            bool valueChanged = !Equals(value, lastValue);
            actuated = nowActuated;
            lastValue = value;
            activeControl = control ?? trigger;
            if (nowActuated && !wasActuated)
                pressedUpdate = InputSystem.updateCount;
            else if (!nowActuated && wasActuated)
                releasedUpdate = InputSystem.updateCount;

            bool press = nowActuated && !wasActuated;
            bool release = !nowActuated && wasActuated;
            var kind = CurrentInteraction.kind;
            if (type == InputActionType.PassThrough && kind == InteractionKind.Default)
            {
                if (valueChanged)
                    Fire(InputActionPhase.Performed, activeControl);
                return;
            }
            switch (kind)
            {
                case InteractionKind.ReleaseOnly:
                    if (press)
                        Fire(InputActionPhase.Started, activeControl);
                    else if (release && phase == InputActionPhase.Started)
                        Fire(InputActionPhase.Performed, activeControl, true);
                    break;
                case InteractionKind.PressAndRelease:
                    if (press)
                    {
                        Fire(InputActionPhase.Started, activeControl);
                        Fire(InputActionPhase.Performed, activeControl);
                    }
                    else if (release)
                        Fire(InputActionPhase.Performed, activeControl, true);
                    break;
                case InteractionKind.Hold:
                    if (press)
                        Fire(InputActionPhase.Started, activeControl);
                    else if (release && (phase == InputActionPhase.Started || phase == InputActionPhase.Performed))
                        Fire(InputActionPhase.Canceled, activeControl);
                    break;
                case InteractionKind.Tap:
                    if (press)
                        Fire(InputActionPhase.Started, activeControl);
                    else if (release && phase == InputActionPhase.Started)
                    {
                        if (Now - startTime <= CurrentInteraction.duration)
                            Fire(InputActionPhase.Performed, activeControl, true);
                        else
                            Fire(InputActionPhase.Canceled, activeControl);
                    }
                    break;
                default:
                    // A Button action fires started and performed together at the press point
                    // here; in the Input System, started comes as soon as the control leaves its
                    // default value and performed when it crosses the press point.
                    if (press)
                    {
                        Fire(InputActionPhase.Started, activeControl);
                        Fire(InputActionPhase.Performed, activeControl);
                    }
                    else if (release)
                        Fire(InputActionPhase.Canceled, activeControl);
                    else if (nowActuated && valueChanged && type != InputActionType.Button)
                        Fire(InputActionPhase.Performed, activeControl);
                    break;
            }
        }

        // Hold and tap time out with the frames.
        internal void Tick()
        {
            if (phase != InputActionPhase.Started)
                return;
            var current = CurrentInteraction;
            if (current.kind == InteractionKind.Hold && Now - startTime >= current.duration)
                Fire(InputActionPhase.Performed, activeControl);
            else if (current.kind == InteractionKind.Tap && Now - startTime > current.duration)
                Fire(InputActionPhase.Canceled, activeControl);
        }

        static double Now => Time.unscaledTime;

        void Fire(InputActionPhase newPhase, InputControl control, bool backToWaiting = false)
        {
            if (!enabled)
                return;
            double now = Now;
            if (newPhase == InputActionPhase.Started)
                startTime = now;
            if (newPhase == InputActionPhase.Performed)
                performedUpdate = InputSystem.updateCount;
            phase = newPhase;
            var context = new CallbackContext(this, control, newPhase, now, startTime);
            // As the Input System does, a callback's exception is logged and the input goes on.
            try
            {
                switch (newPhase)
                {
                    case InputActionPhase.Started:
                        started?.Invoke(context);
                        break;
                    case InputActionPhase.Performed:
                        performed?.Invoke(context);
                        break;
                    case InputActionPhase.Canceled:
                        canceled?.Invoke(context);
                        break;
                }
                actionMap?.OnActionTriggered(context);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if ((backToWaiting || newPhase == InputActionPhase.Canceled) && phase == newPhase && enabled)
                phase = InputActionPhase.Waiting;
        }

        // The value of the strongest binding, with its actuation and control.
        object Evaluate(out float magnitude, out InputControl control)
        {
            object best = null;
            magnitude = 0;
            control = null;
            bool isVector = false;
            foreach (var group in Groups)
            {
                object value = group.Evaluate(out float groupMagnitude, out InputControl groupControl);
                isVector |= value is Vector2;
                if (best == null || groupMagnitude > magnitude)
                {
                    best = value;
                    magnitude = groupMagnitude;
                    control = groupMagnitude > 0 ? groupControl : null;
                }
            }
            if (magnitude == 0)
                return isVector ? (object)Vector2.zero : 0f;
            return best;
        }

        static List<InputControl> ResolvePath(string path)
        {
            var result = new List<InputControl>();
            if (string.IsNullOrWhiteSpace(path))
                return result;
            path = path.Trim();
            string layout;
            string rest;
            if (path.StartsWith("<", StringComparison.Ordinal))
            {
                int end = path.IndexOf('>');
                if (end < 0)
                    return result;
                layout = path.Substring(1, end - 1);
                rest = path.Substring(end + 1).TrimStart('/');
            }
            else
            {
                string trimmed = path.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                if (slash < 0)
                    return result;
                layout = trimmed.Substring(0, slash);
                rest = trimmed.Substring(slash + 1);
            }
            foreach (var device in InputSystem.devices)
            {
                if (layout != "*" && !IsLayout(device, layout))
                    continue;
                // The rest of the path must equal one control name of the device, so child paths
                // such as a stick's x axis or usages in braces find nothing here, though the Input
                // System resolves them.
                var control = device.FindControl(rest);
                if (control != null)
                    result.Add(control);
            }
            return result;
        }

        static bool IsLayout(InputDevice device, string layout)
        {
            for (var t = device.GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase) || string.Equals(device.name, layout, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, double time, double startTime)
            {
                this.action = action;
                this.control = control;
                this.phase = phase;
                this.time = time;
                this.startTime = startTime;
            }

            public InputAction action { get; }
            public InputControl control { get; }
            public InputActionPhase phase { get; }
            public double time { get; }
            public double startTime { get; }
            public double duration => time - startTime;
            public bool started => phase == InputActionPhase.Started;

            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();

            public override string ToString() => $"{{ action={action} phase={phase} time={time} control={control} }}";
        }

        sealed class BindingGroup
        {
            public readonly string composite;
            public readonly Dictionary<string, string> parameters;
            public readonly List<(string part, InputControl control)> parts = new List<(string, InputControl)>();

            public BindingGroup(string compositePath)
            {
                if (compositePath != null)
                    composite = Interaction.ParseNameAndParameters(compositePath, out parameters);
            }

            float Part(string name, out InputControl control)
            {
                float best = 0;
                control = null;
                foreach (var part in parts)
                    if (part.part == name && (control == null || part.control.magnitude > best))
                    {
                        best = part.control.magnitude;
                        control = part.control;
                    }
                return best;
            }

            public object Evaluate(out float magnitude, out InputControl control)
            {
                control = null;
                switch (composite)
                {
                    case null:
                        control = parts[0].control;
                        magnitude = control.magnitude;
                        return control.ReadValueAsObject();
                    case "2dvector":
                    {
                        float up = Part("up", out var cUp), down = Part("down", out var cDown);
                        float left = Part("left", out var cLeft), right = Part("right", out var cRight);
                        var value = new Vector2(right - left, up - down);
                        parameters.TryGetValue("mode", out string mode);
                        // Mode 1 or no mode normalizes and mode 2 takes the signs here; in the
                        // Input System's 2D vector composite, 0 or no mode normalizes, 1 (Digital)
                        // leaves the vector unnormalized and 2 (Analog) uses the raw part values.
                        if (mode == "1" || mode == null)
                            value = value.normalized;
                        else if (mode == "2")
                            value = new Vector2(Math.Sign(value.x), Math.Sign(value.y));
                        magnitude = value.magnitude;
                        control = Strongest((up, cUp), (down, cDown), (left, cLeft), (right, cRight));
                        return value;
                    }
                    case "1daxis":
                    {
                        float negative = Part("negative", out var cNegative), positive = Part("positive", out var cPositive);
                        float value = positive - negative;
                        magnitude = Math.Abs(value);
                        control = Strongest((negative, cNegative), (positive, cPositive));
                        return value;
                    }
                    case "buttonwithonemodifier":
                    case "onemodifier":
                    {
                        float modifier = Part("modifier", out _);
                        float button = Math.Max(Part("button", out var cButton), Part("binding", out var cBinding));
                        control = cButton ?? cBinding;
                        float value = modifier >= ButtonControl.pressPoint ? button : 0f;
                        magnitude = value;
                        return value;
                    }
                    default:
                        magnitude = 0;
                        return 0f;
                }
            }

            static InputControl Strongest(params (float value, InputControl control)[] parts)
            {
                InputControl control = null;
                float best = 0;
                foreach (var part in parts)
                    if (part.value > best)
                    {
                        best = part.value;
                        control = part.control;
                    }
                return control;
            }
        }
    }

    internal enum InteractionKind
    {
        Default,
        ReleaseOnly,
        PressAndRelease,
        Hold,
        Tap
    }

    internal sealed class Interaction
    {
        public InteractionKind kind;
        public float duration;

        public static Interaction Parse(string text)
        {
            var result = new Interaction();
            if (string.IsNullOrWhiteSpace(text))
                return result;
            // Only the first interaction in the list is used; the Input System runs every
            // interaction listed.
            string first = text.Split(';')[0];
            int comma = first.IndexOf(',');
            if (comma >= 0 && (first.IndexOf('(') < 0 || comma < first.IndexOf('(')))
                first = first.Substring(0, comma);
            string name = ParseNameAndParameters(first, out var parameters);
            parameters.TryGetValue("duration", out string duration);
            // Other names such as slowTap or multiTap fall back to the default behavior here, and
            // parameters other than behavior and duration, such as pressPoint, are ignored. The
            // defaults of 0.4 and 0.2 are fixed, whereas the Input System takes them from
            // InputSettings.
            switch (name)
            {
                case "press":
                    parameters.TryGetValue("behavior", out string behavior);
                    result.kind = behavior == "1" ? InteractionKind.ReleaseOnly : behavior == "2" ? InteractionKind.PressAndRelease : InteractionKind.Default;
                    break;
                case "hold":
                    result.kind = InteractionKind.Hold;
                    result.duration = duration != null ? float.Parse(duration, CultureInfo.InvariantCulture) : 0.4f;
                    break;
                case "tap":
                    result.kind = InteractionKind.Tap;
                    result.duration = duration != null ? float.Parse(duration, CultureInfo.InvariantCulture) : 0.2f;
                    break;
            }
            return result;
        }

        // "Name(a=1,b=2)" gives "name" and {a: "1", b: "2"}.
        public static string ParseNameAndParameters(string text, out Dictionary<string, string> parameters)
        {
            parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            text = text.Trim();
            int open = text.IndexOf('(');
            if (open < 0)
                return text.ToLowerInvariant();
            int close = text.LastIndexOf(')');
            string inner = text.Substring(open + 1, (close > open ? close : text.Length) - open - 1);
            foreach (var pair in inner.Split(','))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    parameters[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            return text.Substring(0, open).Trim().ToLowerInvariant();
        }
    }
}
