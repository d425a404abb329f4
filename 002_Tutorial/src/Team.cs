/// <summary>
/// Two teams: Ally, the zero default, and Enemy.
/// </summary>
public enum Team {
	Ally,
	Enemy
}
