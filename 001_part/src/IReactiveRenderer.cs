/// <summary>
/// Reads and writes named string variables held by a renderer.
/// </summary>
public interface IReactiveRenderer {
	void SetVar(string name, string value);
	string GetVar(string name);
}
