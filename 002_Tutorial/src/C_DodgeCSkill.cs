/*
 * Class skill that turns a failed evasion into a dodge. Init hooks OnTryToEvade on the fight
 * controller and OnDispose unhooks it. When the group is active, the unit can act and the cooldown
 * is over, the evasion succeeds, the cooldown restarts and the model is marked as dodged. Only
 * then does ReadyToAct look for a target; StartExecution clears the mark, applies a Dodge
 * knockback built from the target's and the unit's positions, and turns the unit toward the
 * target.
 */
using Newtonsoft.Json.Linq;
using System;
using Zenject;
using Random = UnityEngine.Random;

public class C_DodgeCSkill : C_ClassSkill<M_DodgeCSkill, M_DodgeCSGroup>
{
    private C_DodgeCSGroup skillController;
	static readonly string[] _animationNames = { "dodge-in", "dodge-fly", "dodge-out" };

	public override string BTName => "NC-DodgeCSkill";
	public override string[] animationNames => _animationNames;

	public C_DodgeCSkill(M_DodgeCSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_DodgeCSkill(M_DodgeCSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	protected override void Init()
	{
		base.Init();
		skillController = (C_DodgeCSGroup)csGroup.controller;
		unit.fightController.OnTryToEvade += OnTryToEvade;
	}

    protected override void OnDispose()
    {
        base.OnDispose();
		unit.fightController.OnTryToEvade -= OnTryToEvade;
	}

	void OnTryToEvade(ref bool success)
	{
		// An evasion that already succeeded is left alone, and the cooldown is not spent.
		if (success)
			return;
		if (!csGroup.active || !unit.canAct)
			return;
		if (IsNotOnCooldown())
		{
			success = true;
			_model.Set(M_Action._elapsedCooldown, 0);
			_model.dodged = true;
		}
	}

	public override bool ReadyToAct()
	{
		if (!_model.dodged)
			return false;
		_model.target = FindValidTarget();
		if (_model.target == null)
			return false;
		return true;
	}

	public override void StartExecution()
	{
		_model.dodged = false;
		var knockback = CreateKnockback(_model.target, view.tr.position);
		unit.fightController.ApplyKnockBack(knockback);
		view.LookAt(_model.target.view.tr.position);
		PlaySound();
	}

	/// <summary>
	/// Fixed speed 150 and acceleration -280, with no damage.
	/// </summary>
	M_Knockback CreateKnockback(M_Unit target, UnityEngine.Vector3 pos)
	{
		return M_Knockback.Get(type: KnockbackType.Dodge, speed: 150, acceleration: -280, target: target.view.tr.position,
			source: pos, damage: null);
	}

    public override bool OnChanneling() => false;
}
