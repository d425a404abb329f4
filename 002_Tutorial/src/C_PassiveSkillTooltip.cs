/*
 * Builds a passive skill tooltip from the skill's name and subtype plus every property declared
 * below M_PassiveSkill on T, found once per closed T by reflection. It rewrites those values and
 * rebuilds whenever the skill signals a refresh. Unlike the active skill tooltip, it adds no fixed
 * cost, duration or cooldown keys.
 */
using System.Collections.Generic;
using System.Reflection;

public class C_PassiveSkillTooltip<T> : C_Tooltip<T> where T : M_PassiveSkill
{
    private static readonly string[] subKeys = new[] { "Skills.Description" };
    private static readonly ReactiveStringProperty[] subProps = new[] { M_SkillTooltip._description };
    static List<KeyValuePair<string, PropertyInfo>> properties;

    static C_PassiveSkillTooltip()
    {
        properties = new List<KeyValuePair<string, PropertyInfo>>();
        var modelType = typeof(T);
        var staticType = typeof(M_PassiveSkill);
        var modelProperties = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var p in modelProperties)
        {
            // Skips properties declared on M_PassiveSkill or on its bases, and each kept
            // property's name becomes its parameter key.
            if (p.DeclaringType == staticType || !staticType.IsAssignableFrom(p.DeclaringType))
                continue;
            properties.Add(new KeyValuePair<string, PropertyInfo>(p.Name, p));
        }
    }

    public C_PassiveSkillTooltip(T _model) : base("Skills.Title", subKeys, subProps)
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_SkillTooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(T _model)
    {
        _model.Get<bool>(M_PassiveSkill._refresh).Subscribe(_ =>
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

    /// <summary>
    /// Virtual so a subclass can add keys; it runs both at initialization and on every refresh.
    /// </summary>
    protected virtual void OnRefresh(T _model)
    {
        for (var i = 0; i < properties.Count; ++i)
            model.parameters[properties[i].Key] = properties[i].Value.GetValue(_model);
    }
}
