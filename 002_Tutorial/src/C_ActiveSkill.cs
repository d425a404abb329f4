/*
 * Base for active skills. It plays cast and cast-recovery when the unit's animator has a "cast"
 * clip and attack and recovery otherwise, reports Skill priority, and creates a tooltip controller
 * for the model in both constructors.
 */
using UnityEngine;

public abstract class C_ActiveSkill<TModel> : C_Action<TModel>, IC_ActiveSkill<TModel> where TModel : M_ActiveSkill
{
    static readonly string[] _animationNames = new[] { "cast", "cast-recovery" };
    static readonly string[] _fallbackAnimationNames = new[] { "attack", "recovery" };

    public override string[] animationNames => 
        ClipAvailable("cast") ? _animationNames : _fallbackAnimationNames;

    public override int priority => (int)ActionPriority.Skill;

    public C_ActiveSkill(TModel model, M_Unit _unit, Newtonsoft.Json.Linq.JObject parameters = null) : base(model, _unit, parameters)
    {
        new C_ActiveSkillTooltip<TModel>(_model);
    }

    public C_ActiveSkill(TModel model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {
        new C_ActiveSkillTooltip<TModel>(_model);
    }
}
