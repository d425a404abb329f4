/*
 * Turns one InputAction into press-style callbacks. Its started event runs startedAction, and
 * repeating wrappers also fire performedAction at once. Its performed event is treated as the end
 * of the press: it runs finishedAction and the performed callback when the duration limits and the
 * navigator state allow. Update drives key repeat and lets a gamepad hold that reaches minDuration
 * fire and rumble before release; it does nothing unless an owner calls it every frame. The
 * pressed flag ties the three paths together: it is set on start and cleared when the press is
 * consumed, so a press completes at most once.
 */
using MEC;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputActionWrapper
{
    private Action startedAction;
    private Action performedAction;
    private Action finishedAction;

    /// <summary>
    /// When set, a start switches MouseInput.state.device to Keyboard or Gamepad according to the
    /// pressing device; any other device leaves it unchanged.
    /// </summary>
    public bool affectDevice;

    private bool pressed;
    private bool repeatedOnce;
    private bool repeat;
    private float repeatThreshold;
    private float firstRepeatThreshold;

    private bool hasMinDuration;
    private bool hasMaxDuration;
    private float minDuration;
    private float maxDuration;

    private float leftSpeed;
    private float rightSpeed;
    private float rumbleDuration;

    /// <summary>
    /// Navigator state captured at press start; completion is dropped if the UI state has changed
    /// since then, with a Minimap exception in OnPerformed.
    /// </summary>
    private string stateOnStart;
    private double startTime;
    private InputDevice device;

    /// <summary>
    /// Unscaled time of the last repeat firing, compared in Update against the first or the regular
    /// repeat threshold.
    /// </summary>
    private float lastPerformed = float.NegativeInfinity;

    public InputActionWrapper SetMinDuration(float duration)
    {
        hasMinDuration = true;
        minDuration = duration;
        return this;
    }

    public InputActionWrapper SetMaxDuration(float duration)
    {
        hasMaxDuration = true;
        maxDuration = duration;
        return this;
    }

    public InputActionWrapper SetRumble(float left, float right, float duration)
    {
        leftSpeed = left;
        rightSpeed = right;
        rumbleDuration = duration;
        return this;
    }

    public InputActionWrapper(InputAction inputAction, Action performedAction)
        : this(inputAction, null, null, performedAction)
    {
    }

    /// <summary>
    /// Subscribes the handlers and enables the action; the action's event lists then reference the
    /// wrapper, so a caller can drop the instance unless it must call Update.
    /// </summary>
    public InputActionWrapper(InputAction inputAction, Action startedAction, Action finishedAction, Action performedAction)
    {
        this.startedAction = startedAction;
        this.finishedAction = finishedAction;
        this.performedAction = performedAction;
        inputAction.started += OnStarted;
        inputAction.performed += OnPerformed;
        inputAction.Enable();
    }

    public InputActionWrapper(InputAction inputAction, Action performedAction, float repeatThreshold, float firstRepeatThreshold)
        : this(inputAction, null, null, performedAction, repeatThreshold, firstRepeatThreshold)
    {
    }

    /// <summary>
    /// Repeating form: with thresholds 0.15 and 0.5, a held key fires at 0, 0.5, 0.65, 0.8 seconds
    /// and so on, provided Update runs every frame.
    /// </summary>
    public InputActionWrapper(InputAction inputAction, Action startedAction, Action finishedAction, Action performedAction, float repeatThreshold, float firstRepeatThreshold)
        : this(inputAction, startedAction, finishedAction, performedAction)
    {
        this.repeatThreshold = repeatThreshold;
        this.firstRepeatThreshold = firstRepeatThreshold;
        repeat = true;
    }

    private void OnStarted(InputAction.CallbackContext context)
    {
        // A second started while still pressed is ignored, so the start time and the state
        // snapshot stay from the first press.
        if (pressed)
        {
            return;
        }
        device = context.control.device;
        startTime = Time.unscaledTime;
        pressed = true;
        stateOnStart = Services.Navigator.currentState;

        if (affectDevice)
        {
            if (device is Keyboard)
            {
                MouseInput.state.device = Device.Keyboard;
            } else if (device is Gamepad)
            {
                MouseInput.state.device = Device.Gamepad;
            }
        }

        startedAction?.Invoke();

        if (repeat)
        {
            performedAction();
            lastPerformed = Time.unscaledTime;
            repeatedOnce = false;
        }
    }

    private void OnPerformed(InputAction.CallbackContext context)
    {
        if (!pressed)
        {
            return;
        }
        device = context.control.device;

        // The limits are ORed. With no limits this always matches. With only a max of 0.4, a 0.3 s
        // press matches and a 0.5 s press does not; with only a min of 0.4 it is the reverse.
        bool durationMatches = (!hasMinDuration && !hasMaxDuration)
            || (hasMinDuration && context.duration >= minDuration)
            || (hasMaxDuration && context.duration < maxDuration);
        string state = Services.Navigator.currentState;
        // The Minimap exception lets hold-to-show bindings complete even though their own start
        // switched the state to Minimap.
        if (durationMatches && (state == stateOnStart || state == RootNavigator.STATES.MINIMAP_STATE))
        {
            Perform();
        }
        // Cleared whether or not anything ran, so the next started is accepted.
        pressed = false;
    }

    public void Update()
    {
        if (!pressed)
        {
            return;
        }

        if (repeat)
        {
            float threshold = repeatedOnce ? repeatThreshold : firstRepeatThreshold;
            if (lastPerformed + threshold <= Time.unscaledTime)
            {
                repeatedOnce = true;
                lastPerformed = Time.unscaledTime;
                performedAction();
            }
        }

        // A gamepad hold that reaches minDuration fires here without waiting for release; clearing
        // pressed makes the later OnPerformed return early. Keyboard holds are only judged at
        // release.
        if (hasMinDuration && Time.unscaledTime - minDuration >= startTime && device is Gamepad gamepad)
        {
            if (rumbleDuration > 0f)
            {
                gamepad.SetMotorSpeeds(leftSpeed, rightSpeed);
                // The motors are set back to zero after rumbleDuration, scheduled through MEC on
                // the realtime update segment.
                MECUtils.Delay(Global.Timing, () =>
                {
                    ((Gamepad)device).SetMotorSpeeds(0f, 0f);
                }, rumbleDuration, Segment.RealtimeUpdate, null);
            }
            // Unlike OnPerformed, this path has no Minimap exception.
            if (Services.Navigator.currentState == stateOnStart)
            {
                Perform();
            }
            pressed = false;
        }
    }

    private void Perform()
    {
        finishedAction?.Invoke();
        // For repeating wrappers, completion does not call performedAction directly. It runs one
        // more Update pass, which fires only if the current repeat threshold has elapsed.
        if (repeat)
        {
            Update();
        } else
        {
            performedAction();
        }
    }
}
