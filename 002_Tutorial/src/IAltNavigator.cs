/// <summary>
/// Navigates from a navigable in a direction and returns success as a bool.
/// </summary>
public interface IAltNavigator {
	bool NavigateTo(IAltNavigable navigable, Direction dir);
}
