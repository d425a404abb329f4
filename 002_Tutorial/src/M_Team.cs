/*
 * Team model for one side of a fight. It holds the live unit list, a separate unit count, a dead
 * unit list, an identity, class skill groups, a reference to the opposing team, death flags and
 * mutations. All of these go through static descriptors that Get(this) and Set(this, value)
 * resolve per team.
 */
using Newtonsoft.Json;

public class M_Team : Model
{
    [JsonIgnore]
    public C_Team controller;

    public static ModelPropertyList<M_Unit> _units = new ModelPropertyList<M_Unit>();
    public CList<M_Unit> units
    {
        get => _units.Get(this);
        set => _units.Set(this, value);
    }

    /// <summary>
    /// unitCount is stored on its own, and nothing here derives it from units. Code that adds or
    /// removes units has to update it too.
    /// </summary>
    public static ReactiveProperty<int> _unitCount = new ReactiveProperty<int>();
    public int unitCount
    {
        get => _unitCount.Get(this);
        set => _unitCount.Set(this, value);
    }

    /// <summary>
    /// Dead units are kept in a list marked link = true, while units uses a descriptor without that
    /// flag.
    /// </summary>
    public static ModelPropertyList<M_Unit> _deadUnits = new ModelPropertyList<M_Unit>() { link = true };
    public CList<M_Unit> deadUnits
    {
        get => _deadUnits.Get(this);
        set => _deadUnits.Set(this, value);
    }

    public static ReactiveProperty<Team> _identity = new ReactiveProperty<Team>();
    public Team identity
    {
        get => _identity.Get(this);
        set => _identity.Set(this, value);
    }

    public static ModelPropertyList<M_BaseCSGroup> _classSkills = new ModelPropertyList<M_BaseCSGroup>();
    public CList<M_BaseCSGroup> classSkills
    {
        get => _classSkills.Get(this);
        set => _classSkills.Set(this, value);
    }

    /// <summary>
    /// enemy points at another M_Team and is marked link. Two teams can name each other here, so
    /// the pair refer to one another.
    /// </summary>
    public static ModelProperty<M_Team> _enemy = new ModelProperty<M_Team>() { link = true };
    public M_Team enemy
    {
        get => _enemy.Get(this);
        set => _enemy.Set(this, value);
    }

    /// <summary>
    /// dead and dying are independent flags. Nothing here keeps them consistent, so a team can hold
    /// both as true at once.
    /// </summary>
    public static ReactiveProperty<bool> _dead = new ReactiveProperty<bool>();
    public bool dead
    {
        get => _dead.Get(this);
        set => _dead.Set(this, value);
    }

    public static ReactiveProperty<bool> _dying = new ReactiveProperty<bool>();
    public bool dying
    {
        get => _dying.Get(this);
        set => _dying.Set(this, value);
    }

    public static ModelProperty<M_Mutations> _mutations = new ModelProperty<M_Mutations>();
    public M_Mutations mutations
    {
        get => _mutations.Get(this);
        set => _mutations.Set(this, value);
    }
}
