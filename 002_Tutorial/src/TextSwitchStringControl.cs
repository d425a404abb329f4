/*
 * Cycles a setting through a fixed list of options. Each click or Interact moves to the next
 * option and wraps at the end. Subclasses fill keys (label text or language keys) and values
 * (setting values) as parallel lists in Init, which the base class runs before this control
 * subscribes to its property. The label shows the key as is, or translated by the language
 * service, depending on useKeysAsIs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class TextSwitchStringControl<T> : BaseControl, IRootLoaded, IPointerClickHandler
{
	[SerializeField] private bool useKeysAsIs;
	
    protected List<string> keys;
    protected List<T> values;
    
    protected int originalIndex;
    protected int index;
    [SerializeField] private TextMeshProUGUI tmpValue;

    private BaseReactiveProperty<T> prop;
    private Model model;

    #region Inputs
    public override void Interact(IInteractable interactable)
    {
        OnPointerClick(CButton.dummyEvent);
        base.Interact(interactable);
    }
    #endregion
    
    protected override void Init()
    {
    }
    
    public override void OnRootLoaded(M_Root root)
    {
        base.OnRootLoaded(root);
        
        prop = Model.GetPropertyAtPath<T>(path);
        model = Model.GetModelAtPath(path);
        
        model.Get<T>(prop).Subscribe(Render);
    }

    protected void Render(T value)
    {
        isUpdatingControlState = true;
        
        index = values.IndexOf(value);
        // A model value that is missing from values falls back to GetDefaultIndex, which throws
        // unless a subclass overrides it.
        if (index == -1) index = GetDefaultIndex(value);
        if (!isUpdatingModel) originalIndex = index;

        tmpValue.text = useKeysAsIs ? keys[index] : BaseServices.Language.Get(keys[index]);
        
        isUpdatingControlState = false;
    }
    
    protected virtual int GetDefaultIndex(T value)
    {
        throw new System.NotImplementedException();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Prevent infinite loop caused by updating the model from the settings
        if (isUpdatingControlState) return;
        
        // Wraps around: with three options, index 2 moves to 0.
        index = (index + 1) % keys.Count;
        tmpValue.text = useKeysAsIs ? keys[index] : BaseServices.Language.Get(keys[index]);
        
        if (preview)
        {
            isUpdatingModel = true;
            Services.Settings.Set(prop, values[index]);
            isUpdatingModel = false;
        }
    }
    
    protected override void Apply(bool a)
    {
        if (!preview) Services.Settings.Set(prop, values[index]);
        originalIndex = index;
    }

    protected override void Discard(bool a)
    {
        index = originalIndex;
        tmpValue.text = useKeysAsIs ? keys[index] : BaseServices.Language.Get(keys[index]);
        if (preview) Services.Settings.Set(prop, values[index]);
    }
}
