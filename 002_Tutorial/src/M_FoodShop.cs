/// <summary>
/// Food shop model that keeps five lists on top of the base shop state: names, sizes, costs,
/// quantities and tooltips. Nothing here ties their lengths together, so any code that reads them
/// index by index must keep them in step itself. Each list is reached through a static descriptor
/// shared by all instances, and Get(this) and Set(this, value) pick out this instance's list.
/// </summary>
public class M_FoodShop : M_Shop
{
    public override RoomType RoomType => RoomType.FoodShop;

    public static ReactivePropertyList<string> _names = new ReactivePropertyList<string>();
    public CList<string> names
    {
        get => _names.Get(this);
        set => _names.Set(this, value);
    }

    public static ReactivePropertyList<float> _sizes = new ReactivePropertyList<float>();
    public CList<float> sizes
    {
        get => _sizes.Get(this);
        set => _sizes.Set(this, value);
    }

    public static ReactivePropertyList<float> _costs = new ReactivePropertyList<float>();
    public CList<float> costs
    {
        get => _costs.Get(this);
        set => _costs.Set(this, value);
    }

    public static ReactivePropertyList<int> _quantities = new ReactivePropertyList<int>();
    public CList<int> quantities
    {
        get => _quantities.Get(this);
        set => _quantities.Set(this, value);
    }

    public static ModelPropertyList<M_Tooltip> _tooltips = new ModelPropertyList<M_Tooltip>();
    public CList<M_Tooltip> tooltips
    {
        get => _tooltips.Get(this);
        set => _tooltips.Set(this, value);
    }
}
