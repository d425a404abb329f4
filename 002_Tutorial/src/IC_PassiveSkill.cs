/// <summary>
/// Passive skill hooks before and after fights; the generic form exposes a typed, covariant Model.
/// </summary>
public interface IC_PassiveSkill {
	void AfterFight();

	void BeforeFight();
}

public interface IC_PassiveSkill<out TModel> : IC_PassiveSkill where TModel : IM_PassiveSkill {
	TModel Model { get; }
}
