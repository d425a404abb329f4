/*
 * A Navigable that keeps a focused child in currentNavigable and forwards focus, press, cancel and
 * help to it. Together with the parent links in Navigable, this forms a tree. Navigate moves focus
 * along the children's neighbour links, skipping any child that can't take focus.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class Navigator : Navigable
{
    public string command;

    public Navigable defaultNavigable;

    [SerializeField] protected Navigable currentNavigable;

    public bool resetCurrentOnNavigateFrom;

    public bool deactivateOnCancel;

    private void Start () {
        if (defaultNavigable != null) {
            currentNavigable = defaultNavigable;
        }
    }

    /// <summary>
    /// With an alt navigable, this is always focusable. Otherwise, if the current child can't take
    /// focus, the search walks from it in its preferredDirection. Meeting a child marked first
    /// restarts the walk from the current child in the reverse direction. For example, with
    /// preferred Left, if A on the left is disabled and marked first, the search tries the current
    /// child's right neighbour next. The first focusable child found becomes current; a dead end
    /// returns false.
    /// </summary>
    public override bool CanNavigateTo() {
        if (altNavigable != null) {
            return true;
        }

        if (currentNavigable == null) {
            return false;
        }

        var can = currentNavigable.CanNavigateTo();
        if (!can) {
            var check = currentNavigable;
            var isFirst = false;
            do {
                if (check.first) {
                    check = currentNavigable;
                    isFirst = true;
                }
                var next = GetNavigable(check, isFirst ? Utils.Reverse(currentNavigable.preferredDirection) : currentNavigable.preferredDirection);
                if (next != null && next != currentNavigable && !(isFirst && next.first)) {
                    check = next;
                    can = check.CanNavigateTo();
                } else
                    return can;
            } while (!can);

            currentNavigable = check;
        }
        return can;
    }

    public override void NavigateTo(Navigable parent = null) {
        base.NavigateTo(parent);
        if (currentNavigable == null)
            return;
        // The child is focused with this navigator as its parent, which is what NavigateAway
        // climbs back through.
        currentNavigable.NavigateTo(this);
    }

    public override void NavigateFrom() {
        base.NavigateFrom();
        if (currentNavigable != null)
            currentNavigable.NavigateFrom();
        if (resetCurrentOnNavigateFrom)
            ResetCurrent();
    }

    /// <summary>
    /// Resets the whole chain of current children below this one before restoring the default.
    /// </summary>
    public override void ResetCurrent() {
        if (currentNavigable != null)
            currentNavigable.ResetCurrent();
        currentNavigable = defaultNavigable;
    }

    public override void Press() {
        if (currentNavigable != null)
            currentNavigable.Press();
    }

    public override void Release() {
        if (currentNavigable != null)
            currentNavigable.Release();
    }

    public override void Interact() {
        // If the tutorial controller's TryCancel returns true, the input is consumed; without a
        // session, handling continues. This navigator's own interactables take priority over the
        // child.
        if (Global.Root.session?.tutorial.controller.TryCancel() ?? false)
            return;

        if (interactables != null && interactables.Length > 0) {
            base.Interact();
            return;
        }
        if (currentNavigable != null)
            currentNavigable.Interact();
    }

    public override void PressCancel() {
        if (cancellation != null) cancellation.Press();
        else if (currentNavigable != null) currentNavigable.PressCancel();
    }

    public override void ReleaseCancel() {
        if (cancellation != null) cancellation.Release();
        else if (currentNavigable != null) currentNavigable.ReleaseCancel();
    }

    public override void Cancel() {
        if (Global.Root.session?.tutorial.controller.TryCancel() ?? false)
            return;

        if (cancellation != null) cancellation.Interact();
        else if (deactivateOnCancel) {
            NavigateFrom();
            Services.Navigator.Command("back");
        } else if (currentNavigable != null) 
            currentNavigable.Cancel();
    }

    public override void Help(bool on = true) {
        if (currentNavigable != null)
            currentNavigable.Help(on);
    }

    public void SetDefault(Navigable navigable, bool alsoChangeCurrent = true) {
        defaultNavigable = navigable;
        // The current child changes only on request or when none is set.
        if (alsoChangeCurrent || currentNavigable == null)
            currentNavigable = navigable;
    }

    /// <summary>
    /// Tries, in order, the alt navigator, then the current child's own navigation, then the
    /// neighbour links from the current child. For example, if A is current, A.right = B is
    /// disabled and B.right = C is enabled, then Right moves focus from A to C. A dead end or a
    /// loop back to A returns false and leaves focus unchanged.
    /// </summary>
    public override bool Navigate(Direction dir) {
        if (base.Navigate(dir))
            return true;

        if (currentNavigable == null)
            return false;
        
        if (currentNavigable.Navigate(dir)) 
            return true;

        var check = currentNavigable;
        do {
            var next = GetNavigable(check, dir); 
            if (next != null && next != currentNavigable) {
                check = next;
            } else {
                check = currentNavigable;
                break;
            }
        } while (!check.CanNavigateTo());

        if (check == currentNavigable) {
            return false;
        }

        currentNavigable.NavigateFrom();
        currentNavigable = check;
        currentNavigable.NavigateTo(this);
        return true;
    }
}
