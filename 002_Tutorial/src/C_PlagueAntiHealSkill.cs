/*
 * A passive skill controller with no behavior beyond the base: it only sets up the model, icon and
 * tooltip.
 */
using Newtonsoft.Json.Linq;

public class C_PlagueAntiHealSkill : C_PassiveSkill<M_PassiveSkill>
{
    public C_PlagueAntiHealSkill(M_PassiveSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    {}

    public C_PlagueAntiHealSkill(M_PassiveSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    {}

}
