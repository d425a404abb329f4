/// <summary>
/// Upgrades a mutation; the free flag defaults to false.
/// </summary>
public interface IC_Mutation {
	void Upgrade(bool free = false);
}
