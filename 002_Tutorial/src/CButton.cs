/*
 * A Button that can be driven by navigation and interaction calls as well as by the pointer, and
 * that recolours its TextMeshPro label per selection state. Navigation and interaction calls are
 * turned into pointer events on one shared dummy PointerEventData, so they go through the same
 * Button logic as real input. Whether the button is interactable comes from a bit mask, where each
 * source clears or sets its own bit. With disableOnPause, Init subscribes to the game-time stopped
 * flag, which clears the Mouse bit while paused. Init runs from Awake if the root is already
 * initialized, otherwise from OnRootLoaded.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CButton : Button, IRootLoaded, IInteractor, IInteractable, IInteractableProvider, INavigable {
    //UI Specific
    public TextMeshProUGUI tmpText;
    public Color defaultTextColor = Color.white;
    public Color disabledTextColor = Color.white;
    public Color hoverTextColor = Color.white;
    public Color pressedTextColor = Color.white;
    public bool modifyMargins = false;
    public Vector4 defaultMargin;
    public Vector4 disabledMargin;
    public Vector4 hoverMargin;
    public Vector4 pressedMargin;

    public bool controlText = true;
    public bool disableOnPause;

    /// <summary>
    /// Every bit starts set. The Selectable is interactable only while all bits are set, so any one
    /// source clearing its bit disables the button until that same bit is set again.
    /// </summary>
    protected InteractableBits _interactable = (InteractableBits)~0;

    /// <summary>
    /// Static and shared by every CButton. It is created by the first Awake in play mode and is
    /// used by all of the simulated pointer calls below.
    /// </summary>
    public static PointerEventData dummyEvent;

    private bool initialized;

    /// <summary>
    /// Navigation skips buttons that are not interactable or are inactive in the hierarchy.
    /// </summary>
    public bool CanNavigateTo() {
        if(!interactable || !gameObject.activeInHierarchy) {
            return false;
        }
        return true;
    }

    public void NavigateTo() {
        OnPointerEnter(dummyEvent);
    }

    public void NavigateFrom() {
        OnPointerExit(dummyEvent);
    }

    /// <summary>
    /// The interactable argument is ignored; the press becomes a pointer-down on the dummy event.
    /// </summary>
    public void Press(IInteractable interactable) {
        OnPointerDown(dummyEvent);
    }

    public void Release(IInteractable interactable) {
        OnPointerUp(dummyEvent);
    }

    public void Interact(IInteractable interactable) {
        OnPointerClick(dummyEvent);
    }

    public void SetInteractable(InteractableBits value) {
        _interactable |= value;
        SetInteractable();
    }

    public void ResetInteractable(InteractableBits value) {
        _interactable &= ~value;
        SetInteractable();
    }

    public void SetInteractable(bool enable, InteractableBits value) {
        if(enable) {
            SetInteractable(value);
        } else {
            ResetInteractable(value);
        }
    }

    protected void SetInteractable() {
        // For example, after ResetInteractable(Mouse) the mask is no longer ~0, so interactable
        // becomes false. SetInteractable(Mouse) restores all bits and re-enables the button.
        interactable = (int)_interactable == ~0;
    }

    protected override void Awake() {
        base.Awake();

        if(Application.isPlaying) {
            // If no label was assigned, the first TextMeshProUGUI among the children is used.
            if(controlText && tmpText == null) {
                tmpText = GetComponentInChildren<TextMeshProUGUI>();
            }

            dummyEvent = dummyEvent ?? new PointerEventData(EventSystem.current);

            // The initialized flag keeps this path from running Init a second time for the same
            // object.
            if(Global.Root != null && Global.Root.initialized && !initialized) {
                Init(Global.Root);
            }
        }
    }

    /// <summary>
    /// Selected uses the same colour and margin as Highlighted. The label is changed before the
    /// base call, so the Button's own transition still runs afterwards.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant) {
        if(controlText && tmpText != null) {
            switch(state) {
                case SelectionState.Normal:
                    if(modifyMargins) {
                        tmpText.margin = defaultMargin;
                    }
                    tmpText.color = defaultTextColor;
                    break;

                case SelectionState.Highlighted:
                    if(modifyMargins) {
                        tmpText.margin = hoverMargin;
                    }
                    tmpText.color = hoverTextColor;
                    break;

                case SelectionState.Selected:
                    if(modifyMargins) {
                        tmpText.margin = hoverMargin;
                    }
                    tmpText.color = hoverTextColor;
                    break;

                case SelectionState.Pressed:
                    if(modifyMargins) {
                        tmpText.margin = pressedMargin;
                    }
                    tmpText.color = pressedTextColor;
                    break;

                case SelectionState.Disabled:
                    if(modifyMargins) {
                        tmpText.margin = disabledMargin;
                    }
                    tmpText.color = disabledTextColor;
                    break;
            }
        }

        base.DoStateTransition(state, instant);
    }

    public void OnRootLoaded(M_Root root) {
        Init(root);
    }

    private void Init(M_Root root) {
        if(disableOnPause) {
            root.gameTime.Get<bool>(M_GameTime._stopped).Subscribe(DisableOnPause);
        }

        initialized = true;
    }

    /// <summary>
    /// Only the Mouse bit is touched, so bits cleared by other sources stay cleared when the game
    /// resumes.
    /// </summary>
    private void DisableOnPause(bool paused) {
        if(paused) {
            ResetInteractable(InteractableBits.Mouse);
        } else {
            SetInteractable(InteractableBits.Mouse);
        }
    }
}
