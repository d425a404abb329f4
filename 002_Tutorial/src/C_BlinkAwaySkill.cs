/*
 * Gives a unit a reactive blink: evadable physical damage taken while the unit can act, is off
 * cooldown and has enough mana sets a flag, and ReadyToAct reports that flag. StartExecution
 * clears the flag, makes the unit invulnerable and subscribes CreateEffects to the view's
 * animation events. During the fight stage, that callback picks a destination, spawns the origin,
 * destination and stun effects, and unsubscribes itself. Interact then moves the view and drops
 * invulnerability. OnAbort undoes the invulnerability and the subscription if the unit still
 * exists. The nested Addon stuns enemies around the origin.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_BlinkAwaySkill : C_ActiveSkill<M_BlinkAwaySkill>
{
	private static readonly string[] _animationNames = { "blink", "blink-recovery" };
	public override string BTName => "NC-BlinkAway";
	public override string[] animationNames => _animationNames;

	private V_AnimationEventReceiver eventReceiver;
	/// <summary>
	/// Built once in Init so that StartExecution, CreateEffects and OnAbort add and remove the same
	/// delegate instance.
	/// </summary>
	private V_AnimationEventReceiver.AnimationEventDelegate createEffectsDelegate;

	public C_BlinkAwaySkill(M_BlinkAwaySkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{

	}

	public C_BlinkAwaySkill(M_BlinkAwaySkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{

	}

	protected override void Init()
	{
		base.Init();
		// The handler only records that a blink is wanted; the blink itself runs later, through
		// ReadyToAct and the skill's execution.
		unit.fightController.OnPhysicalDamage += OnPhysicalDamage;
		eventReceiver = view.GetComponent<V_AnimationEventReceiver>();
		createEffectsDelegate = CreateEffects;
	}

	protected override void OnDispose()
	{
		base.OnDispose();
		unit.fightController.OnPhysicalDamage -= OnPhysicalDamage;
	}

	void OnPhysicalDamage(M_Damage damage, M_Unit a)
	{
		// Damage flagged Secondary or CantBeEvaded never triggers a blink, and neither does damage
		// taken while the unit cannot act.
		if (!unit.canAct || damage.type.HasAny(DamageType.Secondary | DamageType.CantBeEvaded)) return;

		if (IsNotOnCooldown() && IsEnoughMana())
		{
			// The flag stays set until StartExecution clears it, so later hits before the blink
			// only set it again.
			_model.blinked = true;
		}
	}

    public override bool ReadyToAct()
    {
        return _model.blinked;
    }

    public override void StartExecution()
    {
        base.StartExecution();
        _model.blinked = false;
        // Invulnerability covers the time from the blink animation starting until Interact moves
        // the unit; OnAbort clears it the same way if the blink is cut short.
        unit.traits |= Traits.Invulnerable;
        unit.Commit(M_Unit._traits);
        eventReceiver.OnEvent += createEffectsDelegate;
    }

    private void CreateEffects()
    {
        // Outside the fight stage the method returns before unsubscribing, so it stays attached
        // and runs again on the next animation event.
        if(session.stage != SessionStage.Fight)
        {
            return;
        }
        FindTargetPosition();
        Services.PrefabEffectPool.Create(M_Effect.Get(), "Effects/Prefabs/blink-origin-vfx", view.tr.position);
        Services.PrefabEffectPool.Create(M_Effect.Get(), "Effects/Prefabs/blink-destination-vfx", _model.targetPos);
        var effect = M_Effect.Get();
        // The addon carries the skill model and unit, so the stun is centred on the aoe-stun
        // effect placed at the origin position.
        effect.addons.Add(ActiveSkillEffectAddon<M_BlinkAwaySkill, M_Effect>.Get<Addon>(_model, unit, effect));
        Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/aoe-stun", view.tr.position);
        eventReceiver.OnEvent -= createEffectsDelegate;
    }

    void FindTargetPosition()
    {
        var grid = C_Grid.Get("units", 6);
        _model.targetPos = GetOptimalPosition(grid);
        // If the optimal search yields the unit's current position, a random free position is used
        // instead.
        if (_model.targetPos == view.tr.position)
        {
            _model.targetPos = GetRandomPosition(grid);
        }
    }

	private Vector3 GetOptimalPosition(C_Grid grid)
	{
        // Spacing rule passed to the grid. Allies are kept apart by the sum of both pixel sizes;
        // other units are kept at this unit's pixel size plus its range. For example, size 10 and
        // range 30 keeps 40 from enemies.
        return grid.GetFreePosition(this.unit, this.view.tr.position, (other, unit) => (other.teamIdentity == unit.teamIdentity) ? (unit.pixelSize + other.pixelSize) : (unit.pixelSize + unit.range), this.unit.team.units, this.unit.team.enemy.units);
	}

	private Vector3 GetRandomPosition(C_Grid grid)
	{
		var corners = grid.GetCorners();
		Vector3 initialPos = Global.rnd.Next(corners.BottomLeftCorner, corners.TopRightCorner);
		// The blinking unit is passed as an extra list to the search; the pooled list is returned
		// right after.
		var otherUnits = ListPool<M_Unit>.Claim();
		otherUnits.Add(unit);
		var targetPos = grid.GetFreePosition(unit, initialPos, unit.team.units, unit.team.enemy.units, otherUnits);
        ListPool<M_Unit>.Release(otherUnits);
		return targetPos;
	}

    protected override void Interact()
    {
        view.tr.position = _model.targetPos;
        unit.traits &= ~Traits.Invulnerable;
        // Clearing the target so the default attack no longer points at the unit it had before the
        // blink.
        unit.defaultAttack.target = null;
    }

    public override void OnAbort()
    {
        base.OnAbort();
        // For a disposed unit the cleanup is skipped, leaving traits and the event subscription
        // untouched.
        if (unit.disposed)
        {
            return;
        }
        unit.traits &= ~Traits.Invulnerable;
        unit.Commit(M_Unit._traits);
        eventReceiver.OnEvent -= createEffectsDelegate;
    }

	/// <summary>
	/// Applies a stun status to each enemy within model.radius of the effect's position. It reuses
	/// an existing stun status or creates a permanent one, then activates it for model.duration.
	/// </summary>
	class Addon : ActiveSkillEffectAddon<M_BlinkAwaySkill, M_Effect>
	{
		private static readonly IC_Status<M_StunStatus> _statusController = M_Status.LookForController<M_StunStatus>();

		protected override void OnApply()
		{
			var enemies = unit.team?.enemy?.units;
			if (enemies == null)
			{
				return;
			}
			for (int i = enemies.Count - 1; i >= 0; --i)
			{
				if (DistanceUtils.InRadius(effect.pos, unit, enemies[i], model.radius))
				{
					var status = _statusController.GetStatus(enemies[i]) ?? _statusController.CreateStatus(enemies[i], StatusScope.Permanent, StatusPriority.Temporary);
					_statusController.Activate(status, model.duration);
				}
			}
		}
	}
}
