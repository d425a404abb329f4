/*
 * Binds a Unity Slider to a float settings property at path, with the same preview, Apply and
 * Discard scheme as the checkbox control. Left and right alternate navigation move the value by
 * 0.04 per step through the slider itself, so the usual change handler runs.
 */
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderControl : BaseControl, IRootLoaded, IAltNavigable, IMonoBehaviour, IAltNavigator
{
    private float originalValue;
    private float value;
    
    private Slider slider;
    
    private BaseReactiveProperty<float> prop;
    private Model model;

    protected override void Init()
    {
        slider = GetComponentInChildren<Slider>();
        slider.onValueChanged.AddListener(OnValueChanged);
        
        var lastIndex = path.LastIndexOf('.');
        key = lastIndex == -1 ? path : path.Substring(lastIndex + 1);
    }
    
    public override void OnRootLoaded(M_Root root)
    {
        base.OnRootLoaded(root);
        
        prop = Model.GetPropertyAtPath<float>(path);
        model = Model.GetModelAtPath(path);
        
        model.Get<float>(prop).Subscribe(Render);
    }

    private void Render(float _value)
    {
        // Notifications caused by this control's own preview write are ignored entirely, so
        // neither the slider nor originalValue moves.
        if (isUpdatingModel) return;
        
        isUpdatingControlState = true;
        value = originalValue = slider.value = _value;
        isUpdatingControlState = false;
    }
    
    private void OnValueChanged(float _value)
    {
        // Prevent infinite loop caused by updating the model from the settings
        if (isUpdatingControlState) return;

        value = _value;
        
        if (preview)
        {
            isUpdatingModel = true;
            Services.Settings.Set(prop, value);
            isUpdatingModel = false;
        }
    }

    protected override void Apply(bool a)
    {
        if (!preview) Services.Settings.Set(prop, value);
        originalValue = value;
    }

    protected override void Discard(bool a)
    {
        // Setting slider.value fires OnValueChanged as well, because the guard flag is not raised
        // here.
        value = slider.value = originalValue;
        if (preview) Services.Settings.Set(prop, value);
    }
    
    public void Increase(float diff)
    {
        // The Slider clamps the new value to its range and fires onValueChanged. That handler
        // stores the value and writes it to the setting when preview is on.
        slider.value += diff;
    }
    
    public void Decrease(float diff)
    {
        slider.value -= diff;
    }
    
    #region Inputs
    public override bool CanNavigateTo()
    {
        if (!slider.interactable) return false;
        return true;
    }

    public override void NavigateTo()
    {
        base.NavigateTo();
    }

    public bool NavigateTo(IAltNavigable navigable, Direction dir)
    {
        switch (dir)
        {
            case Direction.Right:
            {
                Increase(0.04f);
                return true;
            }
            case Direction.Left:
            {
                Decrease(0.04f);
                return true;
            }
        }
        // Up and down are reported as not handled.
        return false;
    }
    #endregion
}
