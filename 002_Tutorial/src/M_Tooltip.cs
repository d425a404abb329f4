/*
 * Tooltip models: a base tooltip with a reactive text, a dirty trigger and a parameter dictionary,
 * plus item, mutation, class and skill variants that add reactive text slots. Display strings and
 * the controller are marked JsonIgnore and so drop out of Newtonsoft serialization. The
 * parameters, dirty and the mutation's classValue carry no such mark and are kept.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

#region TooltipScreens
public class M_Tooltip : Model
{
    [JsonIgnore]
    public C_Tooltip controller;
    /// <summary>
    /// Declared as a TriggerProperty, yet the dirty property below has both a getter and a setter,
    /// unlike the setter-only triggers elsewhere.
    /// </summary>
    public static TriggerProperty _dirty = new();
    public static ReactiveStringProperty _text = new();
    /// <summary>
    /// A plain field with no initializer, not descriptor-backed, so it stays null until something
    /// assigns a dictionary.
    /// </summary>
    public Dictionary<string, object> parameters;
    public bool dirty { get { return _dirty.Get(this); } set { _dirty.Set(this, value); } }
    [JsonIgnore]
    public string text { get { return _text.Get(this); } set { _text.Set(this, value); } }
}

/// <summary>
/// Adds nine text slots, one per stat, each JsonIgnore and each read and written through its own
/// static descriptor.
/// </summary>
public class M_ItemTooltip : M_Tooltip
{
    public static ReactiveStringProperty _warningText = new();
    public static ReactiveStringProperty _damageText = new();
    public static ReactiveStringProperty _rangeText = new();
    public static ReactiveStringProperty _armorText = new();
    public static ReactiveStringProperty _attackSpeedText = new();
    public static ReactiveStringProperty _speedText = new();
    public static ReactiveStringProperty _healthText = new();
    public static ReactiveStringProperty _manaText = new();
    public static ReactiveStringProperty _resistanceText = new();
    [JsonIgnore]
    public string warningText { get { return _warningText.Get(this); } set { _warningText.Set(this, value); } }
    [JsonIgnore]
    public string damageText { get { return _damageText.Get(this); } set { _damageText.Set(this, value); } }
    [JsonIgnore]
    public string rangeText { get { return _rangeText.Get(this); } set { _rangeText.Set(this, value); } }
    [JsonIgnore]
    public string armorText { get { return _armorText.Get(this); } set { _armorText.Set(this, value); } }
    [JsonIgnore]
    public string attackSpeedText { get { return _attackSpeedText.Get(this); } set { _attackSpeedText.Set(this, value); } }
    [JsonIgnore]
    public string speedText { get { return _speedText.Get(this); } set { _speedText.Set(this, value); } }
    [JsonIgnore]
    public string healthText { get { return _healthText.Get(this); } set { _healthText.Set(this, value); } }
    [JsonIgnore]
    public string manaText { get { return _manaText.Get(this); } set { _manaText.Set(this, value); } }
    [JsonIgnore]
    public string resistanceText { get { return _resistanceText.Get(this); } set { _resistanceText.Set(this, value); } }
}

public class M_MutationTooltip : M_Tooltip
{
    public static ReactiveStringProperty _description = new();
    public static ReactiveProperty<Class> _classValue = new();
    [JsonIgnore]
    public string description { get { return _description.Get(this); } set { _description.Set(this, value); } }
    /// <summary>
    /// Unlike description, classValue carries no JsonIgnore, so it is kept when the tooltip is
    /// serialized.
    /// </summary>
    public Class classValue { get { return _classValue.Get(this); } set { _classValue.Set(this, value); } }
}

public class M_ClassTooltip : M_Tooltip
{
    public static ReactiveStringProperty _description = new();
    [JsonIgnore]
    public string description { get { return _description.Get(this); } set { _description.Set(this, value); } }
}

/// <summary>
/// Adds a warning slot beside description; both are JsonIgnore and backed by separate descriptors.
/// </summary>
public class M_SkillTooltip : M_Tooltip
{
    public static ReactiveStringProperty _description = new();
    public static ReactiveStringProperty _warning = new();
    [JsonIgnore]
    public string description { get { return _description.Get(this); } set { _description.Set(this, value); } }

    [JsonIgnore]
    public string warning { get { return _warning.Get(this); } set { _warning.Set(this, value); } }
}
#endregion
