/*
 * Base for settings-menu controls that tints a label for hover and press, and lets keyboard or
 * gamepad navigation reuse the pointer handlers by passing CButton.dummyEvent. When the root model
 * loads, it subscribes Apply and Discard to the settings' apply and discard flags and then calls
 * Init, so subclasses set up their widgets before binding to their own property. Hover and capture
 * live in static fields shared by every control, so while one control holds a press, no other
 * control takes the hover tint.
 */
using System.Collections.Generic;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class BaseControl : MonoBehaviour, IRootLoaded, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, INavigable, IInteractable, IInteractor
{
    public string path;
    public bool preview;
    
    public Color defaultTextColor = Color.white;
    public Color disabledTextColor = Color.white;
    public Color hoverTextColor = Color.white;
    public Color pressedTextColor = Color.white;
    public TextMeshProUGUI label;

    /// <summary>
    /// Shared by all controls. hoveredControl is cleared by any control's exit, even if another
    /// control was entered since.
    /// </summary>
    protected static BaseControl capturedControl;
    protected static BaseControl hoveredControl;
    
    protected string key;

    protected bool isUpdatingControlState;
    protected bool isUpdatingModel;

    private bool isHovered;
    private bool isPressed;

    #region Inputs
    public virtual bool CanNavigateTo()
    {
        return true;
    }

    public virtual void NavigateTo()
    {
        OnPointerEnter(CButton.dummyEvent);
    }

    public virtual void NavigateFrom()
    {
        OnPointerExit(CButton.dummyEvent);
    }

    /// <summary>
    /// isPressed is set first so OnPointerDown skips the mouse-polling coroutine; Release ends this
    /// press instead.
    /// </summary>
    public virtual void Press(IInteractable interactable)
    {
        isPressed = true;
        OnPointerDown(CButton.dummyEvent);
    }

    public virtual void Release(IInteractable interactable)
    {
        OnPointerUp();
        isPressed = false;
    }

    public virtual void Interact(IInteractable interactable)
    {
    }
    #endregion

    protected virtual void Init()
    {
    }
    
    public virtual void OnRootLoaded(M_Root root)
    {
        root.settings.Get<bool>(M_Settings._applySettings).Subscribe(Apply);
        root.settings.Get<bool>(M_Settings._discardSettings).Subscribe(Discard);
        
        Init();
    }

    protected virtual void Apply(bool a)
    {
    }
    
    protected virtual void Discard(bool a)
    {
    }

    #region Input Handling

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        hoveredControl = this;
        if (capturedControl == null)
        {
            label.color = hoverTextColor;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        hoveredControl = null;
        if (capturedControl == null)
        {
            label.color = defaultTextColor;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        
        capturedControl = this;
        label.color = pressedTextColor;
        
        if (!isPressed) Global.Timing.RunCoroutineOnInstance(_WaitForMouseUp());
    }

    /// <summary>
    /// Checks the physical left mouse button once per frame and releases the capture once it is up.
    /// </summary>
    private IEnumerator<float> _WaitForMouseUp()
    {
        while (Mouse.current.leftButton.isPressed) yield return Timing.WaitForOneFrame;
        OnPointerUp();
    }
    
    public void OnPointerUp()
    {
        capturedControl = null;
        label.color = isHovered ? hoverTextColor : defaultTextColor;
        
        // The control now under the pointer skipped its hover tint while another control held the
        // capture, so it gets the tint here.
        if (hoveredControl != null)
        {
            hoveredControl.label.color = hoverTextColor;
        }
    }
    #endregion
}
