/*
 * Channelled ray projectile that sets its sprite width each frame from the strategy's next
 * position instead of flying. It deals damage only once charged, meaning model.time has reached
 * duration divided by the source unit animator's speed. It is interrupted when the target can no
 * longer be attacked or the source cannot move; it then ends early without damage or finishing
 * addons.
 */
using UnityEngine;

public class V_ProjectilePlasmaRay : V_Projectile, IChannelingProjectile
{
    [SerializeField] private float duration = 1;
    public bool expand;

    #region Backing fields
    /// <summary>
    /// Stays infinite until OnInit, so IsCharged is false before initialisation.
    /// </summary>
    private float _speedAdjustedDuration = float.PositiveInfinity;
    private SpriteRenderer sr;
    private Vector2 defaultSize;
    #endregion

    #region Pseudoproperties
    protected bool IsCharged => model.time >= _speedAdjustedDuration;
    protected bool IsInterrupted => (model.Target is not null && !model.Target.canBeAttacked) || model.Source.cantMove;

    protected override bool IsFinished => IsCharged || IsInterrupted;

    public float Duration => duration;
    #endregion

    #region Overrides
    #region Control flow
    protected override void OnAwake()
    {
        base.OnAwake();
        sr = GetComponent<SpriteRenderer>();
        defaultSize = sr.size;
    }

    protected override void OnInit()
    {
        base.OnInit();
        // Fix Sprite issues
        sr.size = new Vector2(0, sr.size.y);
        // Example: a duration of 1 with an animator speed of 2 gives a charge time of 0.5.
        _speedAdjustedDuration = Duration / model.Source.view.GetComponent<V_UnitAnimator>().speed;
    }

    protected override void Update()
    {
        if (model.finished)
            return;

        // model.end is refreshed from charge and interruption state every frame, before
        // base.Update runs.
        model.end = IsFinished;

        base.Update();
    }
    #endregion

    /// <summary>
    /// Before charging completes, this returns false without calling the base implementation.
    /// </summary>
    protected override bool TryInflictDamage() => IsCharged && base.TryInflictDamage();

    protected override void Move(float deltaTime)
    {
        // We still need to calculate the position of the target
        Vector3 nextPos = Strategy.GetNextPosition(model, float.PositiveInfinity);

        if (rotate)
        {
            Strategy.Rotate(model, nextPos);
        }

        // The magnitude of the strategy's next position becomes the ray's full length.
        float distance = Vector3.Magnitude(nextPos);

        if (expand)
        {
            // With expand set, the length grows linearly with charge. Example: at model.time 0.25
            // of a 0.5 charge time, the ray is at half length.
            distance = Mathf.Lerp(0, distance, model.time / _speedAdjustedDuration);
        }
        
        sr.size = new Vector2(distance, sr.size.y);
    }

    protected override void Finish(bool triggerAddons)
    {
        // A charged, uninterrupted ray that the strategy has not finished gets one last
        // full-length Move and a damage attempt before finishing.
        if (!model.finished && !Strategy.IsFinished(model) && IsCharged && !IsInterrupted)
        {
            Move(float.PositiveInfinity);
            TryInflictDamage();
        }

        // Addons fire only if requested and the ray was charged and not interrupted.
        base.Finish(triggerAddons && IsCharged && !IsInterrupted);
    }
    #endregion
}
