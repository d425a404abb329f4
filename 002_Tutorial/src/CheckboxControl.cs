/*
 * Binds a Unity Toggle to a bool settings property found at path and swaps between checked and
 * unchecked sprites. Edits are written to the setting at once when preview is on, otherwise only
 * on Apply. originalValue keeps the last applied or externally set value so Discard can restore
 * it. isUpdatingControlState and isUpdatingModel break the loop between the toggle's change event
 * and the model's subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckboxControl : BaseControl, IRootLoaded
{
    protected bool originalValue;
    protected bool value;
    
    private Toggle toggle;
    
    private BaseReactiveProperty<bool> prop;
    private Model model;

    [SerializeField] private Sprite checkedSprite;
	private Sprite defaultSprite;
    [SerializeField] private SpriteState checkedSpriteState;
	private SpriteState defaultSpriteState;

	private Image img;

    #region Inputs
    public override bool CanNavigateTo()
    {
        if (!toggle.interactable) return false;
        return true;
    }

    public override void NavigateTo()
    {
        base.NavigateTo();
        toggle.OnPointerEnter(CButton.dummyEvent);
    }

    public override void NavigateFrom()
    {
        base.NavigateFrom();
        toggle.OnPointerExit(CButton.dummyEvent);
    }
    
    public override void Press(IInteractable interactable)
    {
        base.Press(interactable);
        toggle.OnPointerDown(CButton.dummyEvent);
    }
    
    public override void Release(IInteractable interactable)
    {
        base.Release(interactable);
        toggle.OnPointerUp(CButton.dummyEvent);
    }
    
    public override void Interact(IInteractable interactable)
    {
        base.Interact(interactable);
        toggle.OnPointerClick(CButton.dummyEvent);
    }
    #endregion

    protected override void Init()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnValueChanged);
        
        // The key is the last dot-separated segment of path, so "a.b.c" gives "c". A path without
        // dots is used whole.
        var lastIndex = path.LastIndexOf('.');
        key = lastIndex == -1 ? path : path.Substring(lastIndex + 1);

        img = GetComponentInChildren<Image>();
        // The sprites present at start-up are the unchecked set that UpdateSprites switches back
        // to.
        defaultSprite = img.sprite;
    defaultSpriteState = toggle.spriteState;
    }
    
    public override void OnRootLoaded(M_Root root)
    {
        // base.OnRootLoaded runs Init, so toggle and img exist before Render is first called.
        base.OnRootLoaded(root);
        
        prop = Model.GetPropertyAtPath<bool>(path);
        model = Model.GetModelAtPath(path);
        
        model.Get<bool>(prop).Subscribe(Render);
        Render(prop.Get(model));
    }

    protected void Render(bool _value)
    {
        isUpdatingControlState = true;
        value = toggle.isOn = _value;
        // A change caused by this control's own preview write leaves originalValue alone, so
        // Discard still returns to the value from before editing.
        if (!isUpdatingModel) originalValue = _value;
        UpdateSprites(_value);
        isUpdatingControlState = false;
    }
    
    private void OnValueChanged(bool _value)
    {
        // Prevent infinite loop caused by updating the model from the settings
        if (isUpdatingControlState) return;

        value = _value;
        UpdateSprites(_value);
        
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
        // Assigning isOn fires onValueChanged, which also refreshes the sprites.
        value = toggle.isOn = originalValue;
        if (preview) Services.Settings.Set(prop, value);
    }
    
    private void UpdateSprites(bool value)
    {
    	img.sprite = value ? checkedSprite : defaultSprite;
    	toggle.spriteState = value ? checkedSpriteState : defaultSpriteState;
    }
}
