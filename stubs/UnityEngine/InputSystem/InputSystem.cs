// Stand-in for the Input System's static UnityEngine.InputSystem.InputSystem: one keyboard and one mouse, updated with the UnityPlayer frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged,
        SoftReset,
        HardReset
    }

    // A press or move changes the control at once and fires the bound actions' callbacks at once; the
    // "this frame" flags (wasPressedThisFrame, triggered ...) hold until the end of the frame
    // (UnityPlayer.OnEndOfFrame), which also clears the mouse delta and scroll.
    public static class InputSystem
    {
        internal static readonly Keyboard keyboard;
        internal static readonly Mouse mouse;
        static readonly List<InputDevice> deviceList = new List<InputDevice>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static int updateCount;

        static InputSystem()
        {
            keyboard = new Keyboard { deviceId = 1 };
            mouse = new Mouse { deviceId = 2 };
            deviceList.Add(keyboard);
            deviceList.Add(mouse);
            UnityPlayer.OnUpdate += Update;
            UnityPlayer.OnEndOfFrame += EndOfFrame;
        }

        public static IReadOnlyList<InputDevice> devices => deviceList;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static void EnableDevice(InputDevice device)
        {
            if (device.enabled)
                return;
            device.enabled = true;
            onDeviceChange?.Invoke(device, InputDeviceChange.Enabled);
        }

        public static void DisableDevice(InputDevice device)
        {
            if (!device.enabled)
                return;
            device.enabled = false;
            onDeviceChange?.Invoke(device, InputDeviceChange.Disabled);
        }

        internal static void OnControlChanged(InputControl control)
        {
            foreach (var action in enabledActions.ToArray())
                if (action.enabled)
                    action.OnControlChanged(control);
        }

        // Hold and tap interactions time out from here.
        static void Update()
        {
            foreach (var action in enabledActions.ToArray())
                if (action.enabled)
                    action.Tick();
        }

        static void EndOfFrame()
        {
            mouse.ResetDeltas();
            updateCount++;
        }
    }
}
