/*
 * A passive skill that shows the unit's resistance as a whole percent, e.g. resistance 0.35 sets
 * percent 35, and flags a refresh; a loaded skill keeps its saved values.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_ResistanceSkill : C_PassiveSkill<M_PassiveSkill>
{
    public C_ResistanceSkill(M_PassiveSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    {
        ((M_ResistanceSkill) _model).Set(M_ResistanceSkill._percent, (float) Mathf.RoundToInt(_unit.resistance * 100));
        _model.Set(M_PassiveSkill._refresh, true);
    }

    public C_ResistanceSkill(M_PassiveSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    {}         
}
