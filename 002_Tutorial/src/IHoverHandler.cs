/// <summary>
/// Hover callbacks for a clickable: enter and exit, plus over handlers for each button that return
/// a bool. OverridesUI comes from IClickHandler.
/// </summary>
public interface IHoverHandler : IClickHandler {
	void OnEnter(IClickable sender, InputState state);

	void OnExit(IClickable sender, InputState state);

	bool OnOver(IClickable sender, InputState state);

	bool OnOverLeft(IClickable sender, InputState state);

	bool OnOverRight(IClickable sender, InputState state);

	bool OnOverMiddle(IClickable sender, InputState state);
}
