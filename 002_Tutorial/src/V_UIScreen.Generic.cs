/*
 * Generic view for a UI screen whose model is looked up in the root's uiScreens by screenName and
 * cast to T. Three model flags drive it. active turns the canvas, scaler and inner object on or
 * off. shown moves the inner rect on or off screen and toggles the collider of modal screens.
 * enabled only calls hooks. hideOnDisable decides whether the on- or off-screen move happens on
 * shown changes or on active changes, and subclasses react through the virtual hooks called around
 * each change.
 */
using UnityEngine;

public class V_UIScreen<T> : Clickable, IRootLoaded where T : M_UIScreen
{
    public string screenName;
    public bool hideOnDisable = true;
    public bool deactivateOnOutsideClick;

    protected GameObject gInner, currentInner;
    protected RectTransform canvasRect, rect, currentRect;
    protected Canvas canvas;
    protected BoxCollider2D col;
    protected CCanvasScaler customScaler;
    protected Navigator navigator;
    
    protected Vector3 onScreen;
    /// <summary>
    /// Parking position (0, 0, -10000), far out along the z axis.
    /// </summary>
    protected Vector3 offScreen = Vector3.back * 10000; 

    protected T model;
    protected bool readyToshow = true;
    
    /// <summary>
    /// int.MinValue never equals a real frame count, so no notification is skipped until a show or
    /// enable has been refused.
    /// </summary>
    private int frameShown = int.MinValue;
    private int frameEnabled = int.MinValue;
    
    private void Awake()
    {
        canvasRect = GetComponent<RectTransform>();
        currentInner = gInner = canvasRect.GetChild(0).gameObject;
        currentRect = rect = gInner.GetComponent<RectTransform>();
        onScreen = rect.anchoredPosition3D;
        canvas = GetComponent<Canvas>();
        col = GetComponent<BoxCollider2D>();
        customScaler = GetComponent<CCanvasScaler>();
        navigator = GetComponent<Navigator>();

        // Everything starts hidden and parked off screen until the model turns the screen on.
        gInner.SetActive(false);
        canvas.enabled = false;
        if (col != null) col.enabled = false;
        customScaler.enabled = false;
        
        rect.anchoredPosition3D = offScreen;
    }
    
    public void OnRootLoaded(M_Root root)
    {
        model = (T)root.uiScreens[screenName];
        
        model.Get<bool>(M_UIScreen._active).Subscribe(OnActiveChanged);
        model.Get<bool>(M_UIScreen._shown).Subscribe(OnShownChanged);
        model.Get<bool>(M_UIScreen._enabled).Subscribe(OnEnabledChanged);
        
        OnAfterRootLoaded(root);
    }

    protected virtual void OnAfterRootLoaded(M_Root root)
    {
    }
    
    private void OnActiveChanged(bool active)
    {
        if (active)
        {
            // Without hideOnDisable, a modal screen is placed on screen as soon as it becomes
            // active, and a non-modal one stays where it is.
            if (!hideOnDisable && model.modal) currentRect.anchoredPosition3D = onScreen;
            currentInner.SetActive(true);
            canvas.enabled = true;
            customScaler.enabled = true;
            OnAfterActivation();
        }
        else
        {
            if (!hideOnDisable) currentRect.anchoredPosition3D = offScreen;
            // This hook runs while the inner object is still active.
            OnBeforeDeactivation();
            currentInner.SetActive(false);
            canvas.enabled = false;
            customScaler.enabled = false;
        }
    }
    
    protected virtual void OnAfterActivation()
    {
    }
    
    protected virtual void OnBeforeDeactivation()
    {
    }
    
    private void OnShownChanged(bool shown)
    {
        if (shown)
        {
            if (col != null && model.modal && readyToshow) col.enabled = true;

            if (readyToshow)
            {
                if (hideOnDisable && model.modal) currentRect.anchoredPosition3D = onScreen;
                OnAfterShown();
            }
            else
            {
                // Wait until all properties are correctly set
                frameShown = Time.frameCount;
                // Resetting the flag refuses the show. The recorded frame lets the resulting false
                // notification in the same frame skip the hide steps.
                model.Set(M_UIScreen._shown, false);
            }
        }
        else
        {
            if (frameShown == Time.frameCount) return;

            OnBeforeHidden();
            if (hideOnDisable) currentRect.anchoredPosition3D = offScreen;
            if (col != null && model.modal) col.enabled = false;
        }
    }
 
    protected virtual void OnAfterShown()
    {
    }
    
    protected virtual void OnBeforeHidden()
    {
    }
    
    private void OnEnabledChanged(bool enabled)
    {
        if (enabled)
        {
            if (readyToshow)
            {
                OnAfterEnabled();
            }
            else
            {
                // Wait until all properties are correctly set
                frameEnabled = Time.frameCount;
                model.Set(M_UIScreen._enabled, false);
            }
        }
        else
        {
            if (frameEnabled == Time.frameCount) return;
            
            OnBeforeDisabled();
        }
    }
 
    protected virtual void OnAfterEnabled()
    {
    }
    
    protected virtual void OnBeforeDisabled()
    {
    }

    #region Inputs
    public override bool OnLeftDown(InputState state)
    {
        // Claims the press only when an outside click closes the screen.
        return deactivateOnOutsideClick;
    }
    
    public override bool OnLeftClick(InputState state)
    {
        if (deactivateOnOutsideClick)
        {
            Services.UIScreens.Off(screenName);
            Services.Navigator.Command("back");
            return true;
        }
        return false;
    }

    #endregion
}
