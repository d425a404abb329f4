/*
 * Builds the tooltip parameters for an active skill model of type T and rebuilds them whenever the
 * skill signals a refresh. The static constructor uses reflection once per closed T to collect the
 * properties declared below M_ActiveSkill. OnRefresh copies their current values into the
 * parameter dictionary, alongside the mana cost, duration and cooldown. The constructor reuses the
 * skill's tooltip model, or attaches a new one, before Init runs.
 */
using System.Collections.Generic;
using System.Reflection;

public class C_ActiveSkillTooltip<T> : C_Tooltip<T> where T : M_ActiveSkill
{
    private static readonly string[] subKeys = new[] { "Skills.Description" };
    private static readonly ReactiveStringProperty[] subProps = new[] { M_SkillTooltip._description };
    static List<KeyValuePair<string, PropertyInfo>> properties;

    static C_ActiveSkillTooltip()
    {
        properties = new List<KeyValuePair<string, PropertyInfo>>();
        var modelType = typeof(T);
        var staticType = typeof(M_ActiveSkill);
        var modelProperties = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var p in modelProperties)
        {
            // Keeps only properties declared on T or on classes between M_ActiveSkill and T.
            // Properties declared on M_ActiveSkill itself or on its bases are skipped, and each
            // kept property's name becomes its parameter key.
            if (p.DeclaringType == staticType || !staticType.IsAssignableFrom(p.DeclaringType))
                continue;
            properties.Add(new KeyValuePair<string, PropertyInfo>(p.Name, p));
        }
    }

    public C_ActiveSkillTooltip(T _model) : base("Skills.Title", subKeys, subProps)
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_SkillTooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(T _model)
    {
        _model.Get<bool>(M_ActiveSkill._refresh).Subscribe(_ =>
        {
            OnRefresh(_model);
            Build();
        });
    }

    protected override void InitParameters(T _model)
    {
        model.parameters["name"] = _model.name;
        model.parameters["subType"] = _model.subType;
        OnRefresh(_model);
    }

    protected virtual void OnRefresh(T _model)
    {
        model.parameters["manaCost"] = _model.manaCost;
        model.parameters["duration"] = _model.duration;
        model.parameters["cooldown"] = _model.cooldown;

        for (var i = 0; i < properties.Count; ++i)
            model.parameters[properties[i].Key] = properties[i].Value.GetValue(_model);
    }
}
