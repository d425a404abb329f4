/// <summary>
/// Numeric priorities for actions, from None at 0 up to Fear at 400.
/// </summary>
public enum ActionPriority {
	None = 0,
	Attack = 100,
	Skill = 200,
	ClassSkill = 300,
	Fear = 400
}
