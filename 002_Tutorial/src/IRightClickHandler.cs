/// <summary>
/// Right-button callbacks for a clickable: click and down, both returning a bool.
/// </summary>
public interface IRightClickHandler : IClickHandler {
	bool OnRightClick(IClickable sender, InputState state) ;

	bool OnRightDown(IClickable sender, InputState state);
}
