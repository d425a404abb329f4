/// <summary>
/// Mutation shop model built on the generic shop over M_Mutation. It reports RoomType.MutationShop
/// and adds integer counters for level, maxLevel, rollCount, quantity and buyCount. Each counter is
/// stored through a static ReactiveProperty shared by every instance and selected per instance with
/// this. Nothing here bounds level by maxLevel or ties the counters to one another.
/// </summary>
public class M_MutationShop : M_Shop<M_Mutation>
{
    public override RoomType RoomType => RoomType.MutationShop;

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

    public static ReactiveProperty<int> _rollCount = new ReactiveProperty<int>();
    public int rollCount
    {
        get => _rollCount.Get(this);
        set => _rollCount.Set(this, value);
    }

    public static ReactiveProperty<int> _quantity = new ReactiveProperty<int>();
    public int quantity
    {
        get => _quantity.Get(this);
        set => _quantity.Set(this, value);
    }

    public static ReactiveProperty<int> _buyCount = new ReactiveProperty<int>();
    public int buyCount
    {
        get => _buyCount.Get(this);
        set => _buyCount.Set(this, value);
    }
}
