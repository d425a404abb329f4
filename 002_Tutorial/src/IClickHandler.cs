/// <summary>
/// Base of the click handler interfaces, carrying only the OverridesUI flag.
/// </summary>
public interface IClickHandler {
	bool OverridesUI { get; }
}
