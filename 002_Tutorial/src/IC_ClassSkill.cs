/// <summary>
/// An action that can also channel and report whether it is still in progress.
/// </summary>
public interface IC_ClassSkill : IC_Action {
	bool InProgress();

	void Channel();
}
