/// <summary>
/// Controller of an active skill. It adds nothing to IC_Action; the covariant form types the model
/// as an IM_ActiveSkill, like IC_PassiveSkill does for passive skills.
/// </summary>
public interface IC_ActiveSkill<out TModel> : IC_Action<TModel> where TModel : IM_ActiveSkill
{
}
