// Stand-in for the Input System's controls (InputControl, ButtonControl, KeyControl, Vector2Control ...): values set by the devices' Press/Release/MoveTo.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        protected InputControl(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public InputDevice device { get; internal set; }
        public string path => device == null || device == this ? "/" + name : $"/{device.name}/{name}";

        public abstract object ReadValueAsObject();
        internal abstract float magnitude { get; }

        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string name) : base(name)
        {
        }

        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;

        public AxisControl(string name) : base(name)
        {
        }

        public override float ReadValue() => value;
        internal override float magnitude => Math.Abs(value);
    }

    // Pressed at a value of 0.5 or more; the frame of the last press and release is kept for wasPressedThisFrame.
    public class ButtonControl : AxisControl
    {
        /// <summary>
        /// A constant in this stub; in the Input System, pressPoint is a per-control setting, and
        /// the global default press point from InputSettings applies when it is unset.
        /// </summary>
        public const float pressPoint = 0.5f;
        int pressedUpdate = -1;
        int releasedUpdate = -1;

        public ButtonControl(string name) : base(name)
        {
        }

        public bool isPressed => value >= pressPoint;
        public bool wasPressedThisFrame => pressedUpdate == InputSystem.updateCount;
        public bool wasReleasedThisFrame => releasedUpdate == InputSystem.updateCount;

        // Sets the value; true when the pressed state changed.
        internal bool SetValue(float newValue)
        {
            bool was = isPressed;
            value = newValue;
            if (was == isPressed)
                return false;
            if (isPressed)
                pressedUpdate = InputSystem.updateCount;
            else
                releasedUpdate = InputSystem.updateCount;
            return true;
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string name, Key keyCode) : base(name)
        {
            this.keyCode = keyCode;
        }

        public Key keyCode { get; }
    }

    public class AnyKeyControl : ButtonControl
    {
        public AnyKeyControl() : base("anyKey")
        {
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;

        public Vector2Control(string name) : base(name)
        {
        }

        public override Vector2 ReadValue() => value;
        internal override float magnitude => value.magnitude;
    }

    public class DeltaControl : Vector2Control
    {
        public DeltaControl(string name) : base(name)
        {
        }
    }
}
