/// <summary>
/// Middle-button callbacks for a clickable: click, down and drag.
/// </summary>
public interface IMiddleClickHandler : IClickHandler {
	bool OnMiddleClick(IClickable sender, InputState state);

	bool OnMiddleDown(IClickable sender, InputState state);

	void OnMiddleDrag(IClickable sender, InputState state);
}
