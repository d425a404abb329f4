/*
 * Summon class skill that only sets its behavior tree name and a four-clip animation sequence.
 */
using Newtonsoft.Json.Linq;

public class C_CultistCSkill : C_SummonCSkill<M_CSkill, M_CultistCSGroup>
{
    public override string BTName => "NC-CultistCSkill";
    static readonly string[] _animationNames = { "summon-in", "summon-in-recovery", "summon-channel", "cast-end" };
    public override string[] animationNames => _animationNames;

    public C_CultistCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {

    }

    public C_CultistCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {

    }
}
