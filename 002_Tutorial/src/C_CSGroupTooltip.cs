/*
 * Base for class-skill group tooltips. Create picks the concrete subclass by name from the class
 * data and instantiates it, and each instance attaches itself to the group's tooltip model.
 * Changes to the level and the variant count update the parameters and rebuild, while subclasses
 * supply the per-level lists through OnLevelChanged.
 */
using Newtonsoft.Json.Linq;
using System;

public abstract class C_CSGroupTooltip<T> : C_Tooltip<T> where T : M_CSGroup
{
    private static readonly string[] subKeys = new[] { "ClassSkills.Description", "ClassSkills.Warning" };
    private static readonly ReactiveStringProperty[] subProps = new[] { M_SkillTooltip._description, M_SkillTooltip._warning };

    public static void Create(M_CSGroup _model)
    {
        Global.Root.session.data.units.classData.TryGetValue(_model.classValue, out var classData);

        // With no class entry, classData and typename are null and the looked-up name becomes
        // "C_CSGroupTooltip".
        var typename = classData != null ? SerializationUtils.Get<string>(classData, "Skill") : null;
        var type = Type.GetType("C_" + typename + "CSGroupTooltip");
        // The instance is not stored here; Init keeps it as the model's controller.
        if (type != null)
            Activator.CreateInstance(type, new object[] { _model });
    }

    public C_CSGroupTooltip(T _model) : base("ClassSkills.Title", subKeys, subProps)
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_SkillTooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(T group)
    {
        group.Get(M_CSGroup._level).Subscribe(level =>
        {
            OnLevelChanged(group, level);
            // Level is stored zero-based and shown one-based, so level 0 displays as 1.
            model.parameters["level"] = level + 1;
            Build();
        });

        group.Get(M_BaseCSGroup._variants).Subscribe(variants =>
        {
            // Only humansRequired[0] is used, so 5 required with 2 variants leaves 3.
            model.parameters["humansLeft"] = group.humansRequired[0] - group.variants;
            Build();
        });
    }

    protected override void InitParameters(T group)
    {
        model.parameters["name"] = group.name;
        model.parameters["level"] = group.level + 1;
        model.parameters["humansLeft"] = group.humansRequired[0] - group.variants;
        model.parameters["class"] = EnumUtils.ToString<Class>(group.classValue);
        OnLevelChanged(group, group.level);
    }

    protected abstract void OnLevelChanged(T group, int level);
}
