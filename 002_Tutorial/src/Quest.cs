/// <summary>
/// Quest kinds: None or Sci.
/// </summary>
public enum Quest {
	None,
	Sci
}
