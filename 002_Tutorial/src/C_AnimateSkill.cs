/*
 * Active skill that raises a corpse as a zombie for the caster's team. DetermineTargets fixes two
 * dead-unit lists. ReadyToAct picks the first usable non-zombie corpse from them. Interact hides
 * that corpse, and an async step spawns a zombie at its position and enters it into the fight.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class C_AnimateSkill : C_ActiveSkill<M_ActiveSkill>
{
	/// <summary>
	/// Filled by DetermineTargets with enemy dead first, then own dead, so enemy corpses are tried
	/// before allied ones.
	/// </summary>
	private CList<M_Unit>[] targets;
	
	public override string BTName => "NC-Skill";

	public override string[] animationNames => _animationNames;

	public C_AnimateSkill(M_ActiveSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_AnimateSkill(M_ActiveSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	public override bool ReadyToAct()
	{
		for (int t = 0; t < targets.Length; t++)
		{
			var list = targets[t];
			for (int i = 0; i < list.Count; i++)
			{
				// Zombies are skipped, so a fallen zombie is never raised again; the first match
				// ends the search and becomes the target.
				if (list[i].traits.Has(Traits.Corpse | Traits.Usable) && list[i].classValue != Class.Zombie)
				{
					_model.target = list[i];
					return true;
				}
			}
		}

		return false;
	}

	public override bool IsStillApplicable()
	{
		if (_model.target == null || _model.target.disposed || !_model.target.usable)
		{
			_model.target = null;
			return false;
		}

		return true;
	}

	protected override void Interact()
	{
		_model.target.traits &= ~Traits.Corpse;
		_model.target.traits |= Traits.Hidden;
		_model.target.Commit(M_Unit._traits);
		Animate(_model.target).Forget();
		// The target is cleared before the zombie exists; Animate keeps its own reference to the
		// corpse for positioning.
		_model.target = null;
	}

	private async UniTaskVoid Animate(M_Unit corpse)
	{
		var zombie = await unit.team.controller.CreateUnit(Class.Zombie, 1);

		// Stop if the skill was disposed during the await or DestroyIfFightFinished reports true
		// for this team.
		if (_model.disposed || zombie.fightController.DestroyIfFightFinished(unit.team))
			return;

		zombie.view.animator.Play("resurrection");
		zombie.Set(M_Unit._traits, zombie.traits | Traits.Spawning | Traits.Temporary);
		zombie.view.tr.position = corpse.view.tr.position;
		unit.team.controller.AddUnit(zombie);
		zombie.team = unit.team;
		zombie.fightController.BeforeFight();
	}

	protected override void DetermineTargets()
	{
		targets = new[]
		{
			unit.team.enemy.deadUnits,
			unit.team.deadUnits
		};
	}

	private static readonly string[] _animationNames =
	{
		"cast",
		"cast-recovery"
	};
}
