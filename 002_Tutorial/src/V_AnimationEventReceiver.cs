using UnityEngine;

/// <summary>
/// Receives the animation events of the unit's clips, which V_UnitAnimator fires itself (their
/// events are taken off the clips), and forwards each one to the skills subscribed to OnEvent.
/// </summary>
public class V_AnimationEventReceiver : MonoBehaviour
{
    public delegate void AnimationEventDelegate();

    /// <summary>
    /// Subscribers stay until they unsubscribe or Init clears them for the view's next unit.
    /// </summary>
    public event AnimationEventDelegate OnEvent;

    /// <summary>
    /// Pooled views are reused by other units, so handlers left by the previous unit are dropped.
    /// </summary>
    public void Init()
    {
        OnEvent = null;
    }

    /// <summary>
    /// The event's int parameter and its running count in the clip are not passed on: each
    /// subscriber counts the events it gets.
    /// </summary>
    public void OnAnimationEvent(int intParameter, int count)
    {
        OnEvent?.Invoke();
    }
}
