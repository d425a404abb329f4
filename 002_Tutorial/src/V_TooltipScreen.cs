/*
 * Positions a tooltip near the pointer, choosing an item, mutation, class, skill or plain-text
 * view by the tooltip's type. Each dirty flag change re-renders the matching view. When rendering
 * returns a coroutine, positioning is blocked until it finishes and one more frame passes; the
 * view's width is then measured and the position applied. Pointer moves always recompute the
 * target position, but apply it only while the screen is not blocked and the model is active.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class V_TooltipScreen : V_UIScreen<M_TooltipScreen>
{
    public TextSetter textSetter;

    [SerializeField] private V_ItemTooltip itemTooltip;
    [SerializeField] private V_MutationTooltip mutationTooltip;
    [SerializeField] private V_ClassTooltip classTooltip;
    [SerializeField] private V_SkillTooltip skillTooltip;

    /// <summary>
    /// Minimum horizontal gap, in canvas units, between the tooltip and the screen edges.
    /// </summary>
    private float border = 20;
    /// <summary>
    /// Vertical offsets: adjustUp for tooltips growing upward from the pointer, adjustDown for ones
    /// hanging below it.
    /// </summary>
    private float adjustUp = 7;
    private float adjustDown = -25;
    /// <summary>
    /// Tooltip width measured after the last coroutine render, used to keep its right edge on
    /// screen.
    /// </summary>
    private float width;
    /// <summary>
    /// True while a render coroutine is pending; it suppresses AssignPosition so the tooltip moves
    /// only once its text has finished updating.
    /// </summary>
    private bool block;

    private void Start()
    {
        itemTooltip.Init();
        itemTooltip.rect.anchoredPosition3D = offScreen;

        mutationTooltip.Init();
        mutationTooltip.rect.anchoredPosition3D = offScreen;

        classTooltip.Init();
        classTooltip.rect.anchoredPosition3D = offScreen;

        skillTooltip.Init();
        skillTooltip.rect.anchoredPosition3D = offScreen;
    }

    protected override void OnAfterRootLoaded(M_Root root)
    {
        textSetter.Awake();

        model.Get<bool>(M_TooltipScreen._dirty).Subscribe(_ => OnTooltipChanged(model.tooltip));
        model.Get<Vector2>(M_TooltipScreen._position).Subscribe(OnPositionChanged);
    }

    protected override void OnAfterActivation()
    {
        CalculatePosition(model.position);
    }

    protected override void OnAfterShown()
    {
        if (block)
            return;

        AssignPosition();
    }

    // We must take in account changes related to the language, number values inside, etc
    private void OnTooltipChanged(M_Tooltip tooltip)
    {
        switch (tooltip)
        {
            case M_ItemTooltip c:
                currentRect = itemTooltip.rect;
                currentInner = itemTooltip.gameObject;

                // Item and mutation renders may return no handle, in which case the position is
                // applied at once.
                if (itemTooltip.Render(c) is CoroutineHandle setterCoroutine)
                {
                    block = true;

                    Timing.RunCoroutine(_OnTextChanged(setterCoroutine), Segment.EndOfFrame);
                }
                else
                {
                    CalculatePosition(model.position);
                    AssignPosition();
                }
                break;
            case M_MutationTooltip c:
                currentRect = mutationTooltip.rect;
                currentInner = mutationTooltip.gameObject;

                if (mutationTooltip.Render(c) is CoroutineHandle setterCoroutine2)
                {
                    block = true;

                    Timing.RunCoroutine(_OnTextChanged(setterCoroutine2), Segment.EndOfFrame);
                }
                else
                {
                    CalculatePosition(model.position);
                    AssignPosition();
                }
                break;
            case M_ClassTooltip c:
                block = true;

                currentRect = classTooltip.rect;
                currentInner = classTooltip.gameObject;

                Timing.RunCoroutine(_OnTextChanged(classTooltip.Render(c)), Segment.EndOfFrame);
                break;
            case M_SkillTooltip c:
                block = true;

                currentRect = skillTooltip.rect;
                currentInner = skillTooltip.gameObject;

                Timing.RunCoroutine(_OnTextChanged(skillTooltip.Render(c)), Segment.EndOfFrame);
                break;
            default:
                block = true;

                currentRect = rect;
                currentInner = gInner;

                Timing.RunCoroutine(_OnTextChanged(textSetter.SetText(tooltip.text)), Segment.EndOfFrame);
                break;
        }
    }

    private IEnumerator<float> _OnTextChanged(CoroutineHandle setterCoroutine)
    {
        yield return Timing.WaitUntilDone(setterCoroutine);

        // In MEC, yielding NegativeInfinity waits one frame, which gives layout time to update
        // sizeDelta before it is read.
        yield return float.NegativeInfinity;

        width = currentRect.sizeDelta.x;
        block = false;

        CalculatePosition(model.position);
        AssignPosition();
    }

    // We must offset the tooltip to the left if we are on the right side
    private void OnPositionChanged(Vector2 mousePosition)
    {
        CalculatePosition(mousePosition);

        if (block)
            return;

        AssignPosition();
    }

    private void CalculatePosition(Vector2 mousePosition)
    {
        // Pivot (0,0) makes the tooltip extend upward from the pointer. This applies for Top, or
        // for RelativeHalf when normalised y is below 0.5; otherwise pivot (0,1) hangs the tooltip
        // below.
        if (model.relativePosition == TooltipPosition.Top || (model.relativePosition == TooltipPosition.RelativeHalf && mousePosition.y < 0.5f))
        {
            currentRect.pivot = Vector2.zero;
        }
        else
        {
            currentRect.pivot = Vector2.up;
        }

        var adjust = adjustDown;

        if (currentRect.pivot == Vector2.zero)
            adjust = adjustUp;

        // Pointer x is normalised: with a width constant of 1000, tooltip width 200 and border 20,
        // x 0.95 gives 950, which is clamped to 780.
        var x = Mathf.Clamp(mousePosition.x * Const.Width, border, Const.Width - border - width);

        // Y is a negative offset from the top, e.g. y 0.75 with height 1000 gives -250 plus the
        // adjust.
        var ptr = new Vector3(x, (-(1 - mousePosition.y) * Const.Height + adjust), 0);

        onScreen = ptr;
    }

    private void AssignPosition()
    {
        // The computed onScreen value is kept and applied by a later call.
        if (block || !model.active)
            return;

        currentRect.anchoredPosition3D = onScreen;
    }
}
