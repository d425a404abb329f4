/// <summary>
/// Tracks a set of units and receives fight, update and restore calls.
/// </summary>
public interface IC_BaseCSGroup {
	void AddUnit(M_Unit unit);

	void AfterFight();

	void BeforeFight();

	void RemoveUnit(M_Unit unit);

	void Update();

	void Restore();
}
