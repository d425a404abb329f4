/// <summary>
/// Left-button callbacks for a clickable: click, down and drop return a bool, while drag and drag
/// end return nothing, and drag end receives success.
/// </summary>
public interface ILeftClickHandler : IClickHandler {
	bool OnLeftClick(IClickable sender, InputState state);

	bool OnLeftDown(IClickable sender, InputState state);

	void OnLeftDrag(IClickable sender, InputState state);

	void OnLeftDragEnd(IClickable sender, bool success);

	bool OnLeftDrop(IClickable sender, InputState state);
}
