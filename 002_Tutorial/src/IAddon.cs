/// <summary>
/// An addon that can be applied, cloned, and report whether it is finished.
/// </summary>
public interface IAddon {
	bool IsFinished { get; } 
	void Apply();
	IAddon Clone();
}
