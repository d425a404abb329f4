/// <summary>
/// Contract for objects switched on or off through a single boolean call.
/// </summary>
public interface IActivatable {
	void Activate(bool active);
}
