/*
 * Base attack shared by the other attacks. The cooldown follows the unit's attack period through a
 * subscription made in Init and removed in OnDispose. StartExecution rolls a crit multiplier,
 * which then picks the crit clips and sound and scales the damage that CreateDamage builds and
 * publishes.
 */
using Newtonsoft.Json.Linq;

public class C_DefaultAttack<TSkillModel> : C_Action<TSkillModel> where TSkillModel : M_DefaultAttack
{
	//property

	public override string BTName => "NC-DefaultAttack";

	public override int priority => (int)ActionPriority.Attack;

	public override string[] animationNames
	{
		get
		{
			// Crit clips are used only when the roll exceeds 1 and a crit clip exists; otherwise
			// the normal pair plays.
			if (_model.critMult > 1f && ClipAvailable("crit"))
				return _critAnimationNames;

			return _animationNames;
		}
	}

	public override bool adjustAnimationSpeed => true;

	protected override bool ResetCooldownBeforeFight => true;

	protected override  CommitPoint CastCommitPoint => CommitPoint.StartFirstAnimation;

	//construct

	public C_DefaultAttack(TSkillModel model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
		// Both start equal to the attack period; later period changes update only cooldown,
		// through OnAttackPeriodChanged.
		_model.cooldown = _model.elapsedCooldown = unit.attackPeriod;
	}

	public C_DefaultAttack(TSkillModel model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//interface

	protected override void Init()
	{
		base.Init();
		unit.Get(M_Unit._attackPeriod).Subscribe(OnAttackPeriodChanged);
	}

	protected override void OnDispose()
	{
		base.OnDispose();
		unit.Get(M_Unit._attackPeriod).Unsubscribe(OnAttackPeriodChanged);
	}

	private void OnAttackPeriodChanged(float period)
	{
		_model.cooldown = period;
	}

	public override void StartExecution()
	{
		base.StartExecution();
		_model.critMult = unit.fightController.GetCritMult();
	}

	protected override void PlaySound()
	{
		if (_model.critMult > 1 && Services.SoundFX.IsGroupValid(unit.view.critSound))
			PlaySound(unit.view.critSound);
		else
			PlaySound(unit.view.attackSound);
	}

	protected sealed override M_Damage CreateDamage()
	{
		// Example: damage 10, bonus 2, mult 1.5 and crit 2 give (10 + 2) * 1.5 * 2 = 36.
		float damageValue = (unit.damage + unit.bonusDamage) * unit.damageMult;
		damageValue *= _model.critMult;

		M_Damage damage = M_Damage.Get(DamageType.Physical, damageValue, unit, _model.target);
		damage.crit = _model.critMult > 1f;

		controller.PublishDamageCreated(damage);

		return damage;
	}

	private static readonly string[] _animationNames =
	{
		"attack",
		"recovery"
	};

	private static readonly string[] _critAnimationNames =
	{
		"crit", "crit-recovery"
	};
}
