/// <summary>
/// Summoning group that, per unit, starts, channels, targets and summons, with progress and
/// channeling checks.
/// </summary>
public interface IC_SummoningCSGroup : IC_BaseCSGroup {
	bool Start(M_Unit unit);

	bool ReadyToAct(M_Unit unit);

	void Channel(M_Unit unit);

	void Summon(M_Unit unit);

	bool InProgress(M_Unit unit);

	bool IsStillChanneling(M_Unit unit);

	void SetTarget(M_Unit unit);
}
