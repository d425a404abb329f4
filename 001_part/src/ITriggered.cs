/// <summary>
/// Contract for objects that act on a parameterless Trigger call.
/// </summary>
public interface ITriggered {
	void Trigger();
}
