/// <summary>
/// Contract exposing a read-only flag that reports whether the implementer is dirty.
/// </summary>
public interface ICList {
	bool dirty { get; }
}
