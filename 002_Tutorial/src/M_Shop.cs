/*
 * Base shop model shared by the food, item and mutation shops, holding shop type, open state,
 * reroll tooltip and roll cost.
 */
using Newtonsoft.Json;

public class M_Shop : Model
{
    [JsonIgnore]
    public C_Shop controller;
    /// <summary>
    /// Subclasses override this to report their room kind, and the base class answers
    /// RoomType.Default.
    /// </summary>
    public virtual RoomType RoomType => RoomType.Default;

    /// <summary>
    /// Each field's static descriptor is shared across all shop instances and subclasses. Passing
    /// this to Get/Set picks the instance's own value.
    /// </summary>
    public static ReactiveProperty<ShopType> _type = new ReactiveProperty<ShopType>();
    public ShopType type
    {
        get => _type.Get(this);
        set => _type.Set(this, value);
    }

    public static ReactiveProperty<bool> _open = new ReactiveProperty<bool>();
    public bool open
    {
        get => _open.Get(this);
        set => _open.Set(this, value);
    }
    public static ModelProperty<M_Tooltip> _rerollTooltip = new ModelProperty<M_Tooltip>();
    public M_Tooltip rerollTooltip
    {
        get => _rerollTooltip.Get(this);
        set => _rerollTooltip.Set(this, value);
    }

    public static ReactiveProperty<float> _rollCost = new ReactiveProperty<float>();
    public float rollCost
    {
        get => _rollCost.Get(this);
        set => _rollCost.Set(this, value);
    }
}
