// Stand-in for the Input System's devices (Keyboard, Mouse, Gamepad) with Press/Release/MoveTo for a host or test to drive them.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        readonly List<InputControl> controlList = new List<InputControl>();

        protected InputDevice(string name) : base(name)
        {
            device = this;
        }

        public bool enabled { get; internal set; } = true;
        public int deviceId { get; internal set; }
        public string layout => GetType().Name;

        public override object ReadValueAsObject() => null;
        internal override float magnitude => 0;

        protected T AddControl<T>(T control) where T : InputControl
        {
            control.device = this;
            controls[control.name] = control;
            controlList.Add(control);
            return control;
        }

        internal InputControl FindControl(string path) => controls.TryGetValue(path, out var control) ? control : null;

        // Sets a button and lets the actions bound to it react.
        protected void SetButton(ButtonControl button, bool pressed)
        {
            if (enabled && button.SetValue(pressed ? 1f : 0f))
                InputSystem.OnControlChanged(button);
        }

        protected void SetVector(Vector2Control control, Vector2 value)
        {
            if (!enabled || control.value == value)
                return;
            control.value = value;
            InputSystem.OnControlChanged(control);
        }
    }

    public class Keyboard : InputDevice
    {
        readonly KeyControl[] keys;

        public Keyboard() : base("Keyboard")
        {
            var values = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[values.Length];
            foreach (var key in values)
                if (key != Key.None)
                    keys[(int)key] = AddControl(new KeyControl(ControlName(key), key));
            anyKey = AddControl(new AnyKeyControl());
            shiftKey = AddControl(new ButtonControl("shift"));
            ctrlKey = AddControl(new ButtonControl("ctrl"));
            altKey = AddControl(new ButtonControl("alt"));
        }

        public static Keyboard current => InputSystem.keyboard;

        public KeyControl this[Key key] => keys[(int)key];
        public AnyKeyControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public KeyControl fKey => this[Key.F];

        // The control names of binding paths: "<Keyboard>/escape", "<Keyboard>/1", "<Keyboard>/leftCtrl" ...
        static string ControlName(Key key)
        {
            string name = key.ToString();
            if (name.StartsWith("Digit", StringComparison.Ordinal))
                return name.Substring(5);
            if (name.StartsWith("OEM", StringComparison.Ordinal))
                return "oem" + name.Substring(3);
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        public void Press(Key key) => SetKey(key, true);
        public void Release(Key key) => SetKey(key, false);

        void SetKey(Key key, bool pressed)
        {
            SetButton(this[key], pressed);
            SetButton(shiftKey, this[Key.LeftShift].isPressed || this[Key.RightShift].isPressed);
            SetButton(ctrlKey, this[Key.LeftCtrl].isPressed || this[Key.RightCtrl].isPressed);
            SetButton(altKey, this[Key.LeftAlt].isPressed || this[Key.RightAlt].isPressed);
            bool any = false;
            foreach (var control in keys)
                any |= control != null && control.isPressed;
            SetButton(anyKey, any);
        }
    }

    public class Pointer : InputDevice
    {
        protected Pointer(string name) : base(name)
        {
            position = AddControl(new Vector2Control("position"));
            delta = AddControl(new DeltaControl("delta"));
            press = AddControl(new ButtonControl("press"));
        }

        public Vector2Control position { get; }
        public DeltaControl delta { get; }
        public ButtonControl press { get; }
    }

    public class Mouse : Pointer
    {
        public Mouse() : base("Mouse")
        {
            leftButton = AddControl(new ButtonControl("leftButton"));
            rightButton = AddControl(new ButtonControl("rightButton"));
            middleButton = AddControl(new ButtonControl("middleButton"));
            forwardButton = AddControl(new ButtonControl("forwardButton"));
            backButton = AddControl(new ButtonControl("backButton"));
            scroll = AddControl(new DeltaControl("scroll"));
        }

        public static Mouse current => InputSystem.mouse;

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }
        public DeltaControl scroll { get; }

        // Moves the pointer to a screen position (pixels); delta adds up until the end of the frame.
        public void MoveTo(Vector2 screenPosition)
        {
            SetVector(delta, delta.value + (screenPosition - position.value));
            SetVector(position, screenPosition);
        }

        public void Scroll(Vector2 amount) => SetVector(scroll, scroll.value + amount);

        public void Press(MouseButton button) => SetMouseButton(button, true);
        public void Release(MouseButton button) => SetMouseButton(button, false);

        void SetMouseButton(MouseButton button, bool pressed)
        {
            SetButton(Button(button), pressed);
            SetButton(press, leftButton.isPressed);
        }

        ButtonControl Button(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left: return leftButton;
                case MouseButton.Right: return rightButton;
                case MouseButton.Middle: return middleButton;
                case MouseButton.Forward: return forwardButton;
                default: return backButton;
            }
        }

        internal void ResetDeltas()
        {
            SetVector(delta, default);
            SetVector(scroll, default);
        }
    }

    // No gamepad is connected: Gamepad.current stays null.
    public class Gamepad : InputDevice
    {
        public Gamepad() : base("Gamepad")
        {
        }

        public static Gamepad current { get; internal set; }

        /// <summary>
        /// Empty in this stub, so no rumble happens; the Input System's Gamepad sends the motor
        /// speeds to the device.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
        Forward,
        Back
    }
}
