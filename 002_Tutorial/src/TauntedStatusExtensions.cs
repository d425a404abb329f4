/// <summary>
/// AddTarget adds a new target only once and watches its traits. If the status is active and the
/// target is within radius, the target becomes a priority target. SubscribeToTraits claims the
/// token list on first use and drops a target from both lists once it turns dead or hidden.
/// </summary>
public static class TauntedStatusExtensions
{
	public static void AddTarget(this M_TauntedStatus status, M_Unit target)
	{
		if (status.targets.Contains(target))
			return;

		status.targets.Add(target);
		SubscribeToTraits(status, target);

		if (!status.active)
			return;

		if (DistanceUtils.InRadius(status.unit, target, status.radius))
			status.unit.defaultAttack.priorityTargets.Add(target);
	}

	public static void SubscribeToTraits(this M_TauntedStatus status, M_Unit target)
	{
		status.tokens = status.tokens ?? ListPool<SubscriptionToken>.Claim(8);
		var token = target.Get(M_Unit._traits).Subscribe(traits =>
		{
			if (traits.HasAny(Traits.Dead | Traits.Hidden))
			{
				status.targets.Remove(target);
				status.unit.defaultAttack.priorityTargets.Remove(target);
			}
		});
		status.tokens.Add(token);
	}
}
