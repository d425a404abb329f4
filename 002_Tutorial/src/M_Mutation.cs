/*
 * Mutation models. M_Mutation holds a positioned mutation with id, name, icon, level, costs,
 * availability, class, neighbor mutations and hover and bought flags, most of them kept in static
 * reactive descriptors. M_SkillMutation adds a map of skills by integer key.
 * M_PassiveSkillMutation and M_PlaceholderMutation add no members, so they differ only by type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// Skills are stored by int key in a plain dictionary, not through a descriptor.
/// </summary>
public class M_SkillMutation : M_Mutation
{
    // Список состояний
    public Dictionary<int, IM_Skill> skills = new Dictionary<int, IM_Skill>();
}


/// <summary>
/// Has no members of its own; only the type distinguishes it from M_SkillMutation.
/// </summary>
public class M_PassiveSkillMutation : M_SkillMutation
{
}
    

/// <summary>
/// Empty subclass, so an instance carries only the base mutation state.
/// </summary>
public class M_PlaceholderMutation : M_Mutation
{
    
}
    

public class M_Mutation : Model
{
    // Список состояний
    [JsonIgnore] public IC_Mutation controller;
    /// <summary>
    /// Plain field outside the descriptor scheme.
    /// </summary>
    public M_Team team;

    public static ReactiveProperty<int>       _id = new ReactiveProperty<int>();
    public        int                         id       { get => _id.Get(this); set => _id.Set(this, value); }
    public static ReactiveStringProperty      _name    = new ReactiveStringProperty();
    public string                             name     { get => _name.Get(this); set => _name.Set(this, value); }
    public static ReactiveStringProperty      _subType = new ReactiveStringProperty();
    public string                             subType  { get => _subType.Get(this); set => _subType.Set(this, value); }
    public static ReactiveStringProperty      _icon    = new ReactiveStringProperty();
    public string                             icon     { get => _icon.Get(this); set => _icon.Set(this, value); }
    public static ReactiveProperty<Vector2Int> _position = new ReactiveProperty<Vector2Int>();
    /// <summary>
    /// Position as integer x and y.
    /// </summary>
    public Vector2Int                          position  { get => _position.Get(this); set => _position.Set(this, value); }
    public static ReactiveProperty<int>        _level    = new ReactiveProperty<int>();
    public int                                 level     { get => _level.Get(this); set => _level.Set(this, value); }
    public static ReactiveProperty<bool>       _simple   = new ReactiveProperty<bool>();
    public bool                                simple    { get => _simple.Get(this); set => _simple.Set(this, value); }

    public static ReactivePropertyList<float> _costs = new ReactivePropertyList<float>();
    /// <summary>
    /// costs is a list and cost is a separate scalar; nothing here picks cost out of costs, for
    /// example by level.
    /// </summary>
    public CList<float>                       costs  { get => _costs.Get(this); set => _costs.Set(this, value); }

    public static ReactiveProperty<float> _cost = new ReactiveProperty<float>();
    public float                          cost  { get => _cost.Get(this); set => _cost.Set(this, value); }

    public static ReactiveProperty<bool> _available = new ReactiveProperty<bool>();
    public bool                          available  { get => _available.Get(this); set => _available.Set(this, value); }

    public static ReactiveProperty<Class> _classValue = new ReactiveProperty<Class>();

    /// <summary>
    /// Serialized under the name class, which C# cannot use as an identifier.
    /// </summary>
    [JsonProperty("class")]
    public Class                          classValue  { get => _classValue.Get(this); set => _classValue.Set(this, value); }
    /// <summary>
    /// Neighbors point to other M_Mutation models; this descriptor sets link, as classModel's does.
    /// </summary>
    public static ModelPropertyList<M_Mutation> _neighbors = new ModelPropertyList<M_Mutation>{link = true};
    public CList<M_Mutation>                     neighbors  { get => _neighbors.Get(this); set => _neighbors.Set(this, value); }
    public static ReactivePropertyList<int> _rnds = new ReactivePropertyList<int>();
    /// <summary>
    /// Stored through a list descriptor, like costs.
    /// </summary>
    public CList<int>                       rnds  { get => _rnds.Get(this); set => _rnds.Set(this, value); }
    /// <summary>
    /// up, right and down are plain auto-properties, not backed by descriptors; this class has no
    /// left counterpart.
    /// </summary>
    public bool                                      up    { get; set; }
    public bool                                      right { get; set; }
    public bool                                      down  { get; set; }
    public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>(){};
    public        M_Tooltip                  tooltip   { get => _tooltip.Get(this); set => _tooltip.Set(this, value); }
    public static ReactiveProperty<bool> _hoveredOnce = new ReactiveProperty<bool>();
    /// <summary>
    /// hoveredOnce and bought are separate flags stored per instance.
    /// </summary>
    public        bool                   hoveredOnce  { get => _hoveredOnce.Get(this); set => _hoveredOnce.Set(this, value); }
    public static ReactiveProperty<bool> _bought = new ReactiveProperty<bool>();

    public bool bought { get => _bought.Get(this); set => _bought.Set(this, value); }

    public static ModelProperty<M_Class> _classModel = new ModelProperty<M_Class>{link = true};
    public M_Class                        classModel { get => _classModel.Get(this); set => _classModel.Set(this, value); }
}
