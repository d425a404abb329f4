/*
 * A focus node for keyboard or gamepad navigation, linked to its neighbours through the direction
 * fields. Awake collects the INavigable and IInteractable components on the same GameObject, and
 * resolves an interactor for each interactable from the object itself or from
 * Services.ControllerPool. Focus changes toggle the hover object and notify the INavigable
 * components. Press, Release and Interact forward to the interactors, and NavigateAway hands focus
 * back up through the parent chain.
 */
using UnityEngine;

public class Navigable : MonoBehaviour
{
    public Navigable left;
    public Navigable right;
    public Navigable up;
    public Navigable down;

    public Navigable cancellation;

    public Direction preferredDirection = Direction.Left;

    public Tooltip[] helpTooltips;
    /// <summary>
    /// Index of the tooltip currently shown; -1 means none.
    /// </summary>
    private int helpIndex = -1;
    public bool showTooltipAutomatically;

    public GameObject hover;

    public bool first;

    protected Navigable parent;
    protected INavigable[] navigables;

    protected IAltNavigable altNavigable;
    protected IAltNavigator altNavigator;

    protected IInteractable[] interactables;
    protected IInteractor[] interactors;

    private void Awake()
    {
        navigables = GetComponents<INavigable>();

        interactables = GetComponents<IInteractable>();
        // Parallel to interactables: interactors[i] handles interactables[i].
        interactors = new IInteractor[interactables.Length];
        for (int i = 0; i < interactables.Length; i++) {
            interactors[i] = interactables[i] as IInteractor ?? Services.ControllerPool.LookForController(interactables[i].GetType()) as IInteractor;
        }

        altNavigable = GetComponent<IAltNavigable>();
        if (altNavigable != null) {
            altNavigator = altNavigable as IAltNavigator ?? Services.ControllerPool.LookForController(altNavigable.GetType()) as IAltNavigator;
        }
    }

    /// <summary>
    /// Focusable only when the object is active, the component is enabled and every INavigable
    /// component agrees; the check stops at the first refusal.
    /// </summary>
    public virtual bool CanNavigateTo() {
        var can = gameObject.activeInHierarchy && enabled;
        if (can)
            for (int i = 0; i < navigables.Length; i++) {
                can = navigables[i].CanNavigateTo();
                if (!can)
                    break;
            }
        return can;
    }

    public virtual void NavigateTo(Navigable parent = null) {
        if (hover != null)
            hover.SetActive(true);

        // Passing null keeps the previous parent, so a refocus without a parent keeps the chain
        // intact.
        this.parent = parent ?? this.parent;

        if (navigables != null)
            for (int i = 0; i < navigables.Length; i++)
                if (MouseInput.state.device >= Device.Gamepad || navigables[i] is IDeviceIgnore)
                    navigables[i].NavigateTo();

        if (showTooltipAutomatically)
            Help();
    }

    public virtual void NavigateFrom() {
        if (hover != null)
            hover.SetActive(false);

        if (navigables != null)
            for (int i = 0; i < navigables.Length; i++)
                navigables[i].NavigateFrom();

        Help(false);
    }

    public virtual void ResetCurrent() {

    }

    public virtual void Press() {
        for (int i = 0; i < interactors.Length; i++)
            interactors[i].Press(interactables[i]);
        Help(false);
    }

    public virtual void Release() {
        for (int i = 0; i < interactors.Length; i++)
            interactors[i].Release(interactables[i]);
    }

    public virtual void Interact() {
        for (int i = 0; i < interactors.Length; i++)
            interactors[i].Interact(interactables[i]);
    }

    public virtual void PressCancel () {
    }

    public virtual void ReleaseCancel () {
    }

    public virtual void Cancel () {
    }

    /// <summary>
    /// Hides the current tooltip, then steps to the next. With two tooltips, repeated calls go -1,
    /// 0, 1, -1. Turning help off, an active mouse capture, or an empty array resets the index to
    /// -1.
    /// </summary>
    public virtual void Help(bool on = true) {
        if (this.helpIndex > -1)
            this.helpTooltips[helpIndex].Help(false);

        if (!on || MouseInput.state.captured != null || this.helpIndex >= this.helpTooltips.Length - 1) 
            this.helpIndex = -1;
        else 
            this.helpIndex++;

        if (this.helpIndex >= 0)
            this.helpTooltips[this.helpIndex].Help(true);
    }

    public virtual bool Navigate(Direction dir) {
        return altNavigator != null && altNavigator.NavigateTo(altNavigable, dir);
    }

    protected Navigable GetNavigable(Navigable navigable, Direction dir) {
        switch (dir) {
            case Direction.Up: return navigable.up;
            case Direction.Down: return navigable.down; 
            case Direction.Right: return navigable.right; 
            case Direction.Left: return navigable.left;
        }
        return null;
    }

    /// <summary>
    /// Leaves focus and gives it back to the parent, if there is one. This component is disabled
    /// during the check so that the parent's CanNavigateTo rejects it and can pick another child. A
    /// parent that can't take focus passes the request to its own parent, and focus is assigned
    /// only when the mouse is not the active device.
    /// </summary>
    public void NavigateAway() {
        NavigateFrom();

        if (parent == null) {
            return;
        }

        enabled = false;

        var navigable = navigables.Length > 0 ? navigables[0] : null;
        bool can = parent.CanNavigateTo();

        if (can) {
            if (MouseInput.state.device != Device.Mouse) {
                parent.NavigateTo(parent.parent);
            }

        } else {
            parent.NavigateAway();
        }
        
        enabled = true;
    }
}
