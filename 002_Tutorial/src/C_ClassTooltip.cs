/*
 * Builds a class tooltip from the class name and, when the class has a skill, that skill's name
 * and its rendered humansRequired list. The list is re-rendered each time the skill's level
 * changes.
 */
using System;
public class C_ClassTooltip : C_Tooltip<M_Class>
{
    private static readonly string[] subKeys = new[] { 
        "Classes.Description"
    };
    private static readonly ReactiveStringProperty[] subProps = new[] { 
        M_ClassTooltip._description
    };
    public C_ClassTooltip(M_Class _model) : base("Classes.Title", subKeys, subProps)
    {
        if (_model.tooltip == null)
            _model.tooltip = new M_ClassTooltip();
        model = _model.tooltip;
        Init(_model);
    }

    protected override void CreateSubscriptions(M_Class classModel)
    {
        // The subscription is made only if a skill exists at construction, so a skill assigned
        // later is not tracked.
        if (classModel.skill != null)
        {
            classModel.skill.Get(M_CSGroup._level).Subscribe(level =>
            {
                model.parameters["humansRequired"] = Utils.RenderSlashedList(classModel.skill.humansRequired, level);
                Build();
            });
        }
    }

    protected override void InitParameters(M_Class classModel)
    {
        model.parameters["name"] = classModel.classValue;
        // When skill is null, hasSkill is false and skillName and humansRequired stay unset.
        model.parameters["hasSkill"] = classModel.skill != null;
        if (classModel.skill != null)
        {
            model.parameters["skillName"] = classModel.skill.name;
            model.parameters["humansRequired"] = Utils.RenderSlashedList(classModel.skill.humansRequired, classModel.skill.level);
        }
    }
}
