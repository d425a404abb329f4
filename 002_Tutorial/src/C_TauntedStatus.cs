/// <summary>
/// Forces the unit onto its taunting targets. On apply, each target within radius becomes a
/// priority target of the default attack and sets the Taunted trait. Removal takes every target out
/// and clears the trait. Restore resubscribes to each target's traits, and Dispose ends those
/// subscriptions and releases their pooled list before the base dispose.
/// </summary>
public class C_TauntedStatus : C_Status<M_TauntedStatus>
{
	protected override string Name => "Taunted";
	protected override string Icon => "taunt";

	protected C_TauntedStatus() { }

	protected override void Restore()
	{
		base.Restore();

		for (int i = 0; i < _model.targets.Count; i++)
			_model.SubscribeToTraits(_model.targets[i]);
	}

	protected override void ApplyStatus()
	{
		for (int i = 0; i < _model.targets.Count; i++)
		{
			if (DistanceUtils.InRadius(_model.unit, _model.targets[i], _model.radius))
			{
				_model.unit.defaultAttack.priorityTargets.Add(_model.targets[i]);
				_model.unit.traits |= Traits.Taunted;
			}
		}
	}

	protected override void RemoveStatus()
	{
		for (int i = 0; i < _model.targets.Count; i++)
		{
			_model.unit.defaultAttack.priorityTargets.Remove(_model.targets[i]);
			_model.unit.traits &= ~Traits.Taunted;
		}
	}

	protected override void Dispose()
	{
		if (_model.tokens is not null)
		{
			for (int i = 0; i < _model.tokens.Count; i++)
				_model.tokens[i].Unsubscribe();

			ListPool<SubscriptionToken>.Release(_model.tokens);
		}

		base.Dispose();
	}
}
