/*
 * Item shop model built on the generic shop over M_Item. It reports RoomType.ItemShop and adds
 * upgrade state: level, maxLevel, upgradeCost, humanCost, quantity and an upgrade tooltip.
 */
using Newtonsoft.Json;

public class M_ItemShop : M_Shop<M_Item>
{
    public override RoomType RoomType => RoomType.ItemShop;

    /// <summary>
    /// Like every property here, the value lives behind a static descriptor shared by all shops,
    /// and Get(this) selects this instance's value. Nothing here keeps level within maxLevel.
    /// </summary>
    public static ReactiveProperty<int> _level = new ReactiveProperty<int>();
    public int level
    {
        get => _level.Get(this);
        set => _level.Set(this, value);
    }

    public static ReactiveProperty<int> _maxLevel = new ReactiveProperty<int>();
    public int maxLevel
    {
        get => _maxLevel.Get(this);
        set => _maxLevel.Set(this, value);
    }

    public static ReactiveProperty<float> _upgradeCost = new ReactiveProperty<float>();
    public float upgradeCost
    {
        get => _upgradeCost.Get(this);
        set => _upgradeCost.Set(this, value);
    }

    public static ReactiveProperty<float> _humanCost = new ReactiveProperty<float>();
    public float humanCost
    {
        get => _humanCost.Get(this);
        set => _humanCost.Set(this, value);
    }

    public static ReactiveProperty<int> _quantity = new ReactiveProperty<int>();
    public int quantity
    {
        get => _quantity.Get(this);
        set => _quantity.Set(this, value);
    }

    /// <summary>
    /// Unlike the numeric fields, this goes through a ModelProperty because it holds a nested
    /// M_Tooltip model rather than a plain value.
    /// </summary>
    public static ModelProperty<M_Tooltip> _upgradeTooltip = new ModelProperty<M_Tooltip>();
    public M_Tooltip upgradeTooltip
    {
        get => _upgradeTooltip.Get(this);
        set => _upgradeTooltip.Set(this, value);
    }
}
