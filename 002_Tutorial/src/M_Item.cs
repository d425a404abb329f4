/*
 * Item model holding a name, a placement size, class and attribute flags, base stats with
 * per-level increments, shop values and reward amounts. These are reactive properties stored in
 * static descriptors and accessed per instance. Plain fields keep the JSON template, the unit
 * prefab name, the avatar and a reserved grid cell. The view reference and the blocked and
 * cantBeGiven flags are excluded from JSON, so Json.NET neither writes nor reads them. The class
 * model is held through a descriptor with link set, and the tooltip through an ordinary model
 * descriptor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class M_Item : Model
{
    /// <summary>
    /// Scene view for this item, excluded from JSON so that only model state is serialized.
    /// </summary>
    [JsonIgnore] public     V_Item  view;

    // состояния
    public static ReactiveStringProperty _name         = new ReactiveStringProperty();
    /// <summary>
    /// The name goes through ReactiveStringProperty, a separate descriptor type from the generic
    /// ReactiveProperty used for numbers.
    /// </summary>
    public string                        name          { get => _name.Get(this); set => _name.Set(this, value); }
    public static ReactiveProperty<int>  _cellSize     = new ReactiveProperty<int>();
    /// <summary>
    /// Stored as an int with no range check here.
    /// </summary>
    public int                           cellSize      { get => _cellSize.Get(this); set => _cellSize.Set(this, value); }
    public static ReactiveProperty<Class> _classValue   = new ReactiveProperty<Class>();
    /// <summary>
    /// classValue is the Class value, while classModel further down holds an M_Class model; the two
    /// are set independently.
    /// </summary>
    public Class                          classValue    { get => _classValue.Get(this); set => _classValue.Set(this, value); }
    public static EnumProperty<Attributes> _attributes  = new EnumProperty<Attributes>(){};
    /// <summary>
    /// Attributes use EnumProperty instead of ReactiveProperty, a distinct descriptor for this
    /// enum.
    /// </summary>
    public Attributes                      attributes     { get => _attributes.Get(this); set => _attributes.Set(this, value); }

    // характеристики
    public static ReactiveProperty<float> _power                    = new ReactiveProperty<float>();
    /// <summary>
    /// The stats from here on are floats, read and written through their descriptors like every
    /// other property.
    /// </summary>
    public float                          power                     { get => _power.Get(this); set => _power.Set(this, value); }
    public static ReactiveProperty<float> _goldReward               = new ReactiveProperty<float>();
    public float                          goldReward                { get => _goldReward.Get(this); set => _goldReward.Set(this, value); }
    public static ReactiveProperty<float> _expReward                = new ReactiveProperty<float>();
    public float                          expReward                 { get => _expReward.Get(this); set => _expReward.Set(this, value); }
    public static ReactiveProperty<float> _damage                   = new ReactiveProperty<float>();
    /// <summary>
    /// Most stats come as a base value paired with a PerLevel value, for damage, range, armor,
    /// resistance, health, mana, attack speed and speed; this class does not combine them by level.
    /// </summary>
    public float                          damage                    { get => _damage.Get(this); set => _damage.Set(this, value); }
    public static ReactiveProperty<float> _damagePerLevel           = new ReactiveProperty<float>();
    public float                          damagePerLevel            { get => _damagePerLevel.Get(this); set => _damagePerLevel.Set(this, value); }
    public static ReactiveProperty<float> _range                    = new ReactiveProperty<float>();
    public float                          range                     { get => _range.Get(this); set => _range.Set(this, value); }
    public static ReactiveProperty<float> _rangePerLevel            = new ReactiveProperty<float>();
    public float                          rangePerLevel             { get => _rangePerLevel.Get(this); set => _rangePerLevel.Set(this, value); }
    public static ReactiveProperty<float> _armor                    = new ReactiveProperty<float>();
    public float                          armor                     { get => _armor.Get(this); set => _armor.Set(this, value); }
    public static ReactiveProperty<float> _armorPerLevel            = new ReactiveProperty<float>();
    public float                          armorPerLevel             { get => _armorPerLevel.Get(this); set => _armorPerLevel.Set(this, value); }
    public static ReactiveProperty<float> _resistance               = new ReactiveProperty<float>();
    public float                          resistance                { get => _resistance.Get(this); set => _resistance.Set(this, value); }
    public static ReactiveProperty<float> _resistancePerLevel       = new ReactiveProperty<float>();
    public float                          resistancePerLevel        { get => _resistancePerLevel.Get(this); set => _resistancePerLevel.Set(this, value); }
    public static ReactiveProperty<float> _health                   = new ReactiveProperty<float>();
    public float                          health                    { get => _health.Get(this); set => _health.Set(this, value); }
    public static ReactiveProperty<float> _healthPerLevel           = new ReactiveProperty<float>();
    public float                          healthPerLevel            { get => _healthPerLevel.Get(this); set => _healthPerLevel.Set(this, value); }
    public static ReactiveProperty<float> _mana                     = new ReactiveProperty<float>();
    public float                          mana                      { get => _mana.Get(this); set => _mana.Set(this, value); }
    public static ReactiveProperty<float> _manaPerLevel             = new ReactiveProperty<float>();
    public float                          manaPerLevel              { get => _manaPerLevel.Get(this); set => _manaPerLevel.Set(this, value); }
    public static ReactiveProperty<float> _attackSpeed              = new ReactiveProperty<float>();
    public float                          attackSpeed               { get => _attackSpeed.Get(this); set => _attackSpeed.Set(this, value); }
    public static ReactiveProperty<float> _attackSpeedPerLevel      = new ReactiveProperty<float>();
    public float                          attackSpeedPerLevel       { get => _attackSpeedPerLevel.Get(this); set => _attackSpeedPerLevel.Set(this, value); }
    public static ReactiveProperty<float> _speed                    = new ReactiveProperty<float>();
    public float                          speed                     { get => _speed.Get(this); set => _speed.Set(this, value); }
    public static ReactiveProperty<float> _speedPerLevel            = new ReactiveProperty<float>();
    public float                          speedPerLevel             { get => _speedPerLevel.Get(this); set => _speedPerLevel.Set(this, value); }
    public static ReactiveProperty<float> _cost                     = new ReactiveProperty<float>();
    /// <summary>
    /// Cost, discount and bought are stored independently; setting discount does not change cost
    /// here.
    /// </summary>
    public float                          cost                      { get => _cost.Get(this); set => _cost.Set(this, value); }
    public static ReactiveProperty<bool>  _discount                 = new ReactiveProperty<bool>();
    public bool                           discount                  { get => _discount.Get(this); set => _discount.Set(this, value); }
    public static ReactiveProperty<bool>  _bought                   = new ReactiveProperty<bool>();
    public bool                           bought                    { get => _bought.Get(this); set => _bought.Set(this, value); }
    public static ModelProperty<M_Class> _classModel                = new ModelProperty<M_Class>{link = true};
    /// <summary>
    /// This descriptor sets link, unlike the tooltip descriptor.
    /// </summary>
    public M_Class                        classModel                { get => _classModel.Get(this); set => _classModel.Set(this, value); }
    public static ReactiveProperty<bool>  _blocked                  = new ReactiveProperty<bool>();
    /// <summary>
    /// JsonIgnore keeps blocked out of JSON in both directions, so it is runtime-only state.
    /// </summary>
    [JsonIgnore] public    bool           blocked                   { get => _blocked.Get(this); set => _blocked.Set(this, value); }
    public static ReactiveProperty<int>  _quality                  = new ReactiveProperty<int>();
    /// <summary>
    /// quality is an int rather than an enum, and no range is enforced here.
    /// </summary>
    public int                           quality                   { get => _quality.Get(this); set => _quality.Set(this, value); }
    public static ReactiveProperty<bool>  _cantBeGiven                  = new ReactiveProperty<bool>();
    /// <summary>
    /// Like blocked, cantBeGiven is left out of JSON.
    /// </summary>
    [JsonIgnore] public    bool           cantBeGiven                   { get => _cantBeGiven.Get(this); set => _cantBeGiven.Set(this, value); }

    /// <summary>
    /// Raw JSON token kept as a plain field, so it is serialized as-is without a descriptor.
    /// </summary>
    public JToken template;
    /// <summary>
    /// Plain string fields that sit outside the descriptor scheme.
    /// </summary>
    public string unitPrefabName;
    public string avatar;
    /// <summary>
    /// Grid cell as integer x and y, held in a plain field.
    /// </summary>
    public Vector2Int reservedCell;
    public static ModelProperty<M_ItemTooltip> _tooltip = new ModelProperty<M_ItemTooltip>(){};
    /// <summary>
    /// The tooltip uses the item-specific M_ItemTooltip type rather than M_Tooltip.
    /// </summary>
    public M_ItemTooltip                        tooltip { get => _tooltip.Get(this); set => _tooltip.Set(this, value); }
}
