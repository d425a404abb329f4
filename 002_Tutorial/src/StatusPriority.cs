/// <summary>
/// Status priorities from Lowest at -200 to Permanent at 500, with None at zero.
/// </summary>
public enum StatusPriority {
	Lowest = -200,
	Low = -100,
	None = 0,
	Temporary = 100,
	Aura = 200,
	Bonus = 300,
	Mutation = 400,
	Permanent = 500
}
