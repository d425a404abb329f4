/*
 * Default attack whose hit is a channelled projectile. The channel clip's length comes from the
 * projectile prefab, and Interact launches the projectile carrying the damage instead of applying
 * it directly.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class C_ChannelingAttack : C_DefaultAttack
{
	public override string BTName => "NC-ChannelingAttack";

	public override string[] animationNames => _animationNames;

	public override void SetAnimationParameters()
	{
		view.animator.SetDuration("channel", _model.channelDuration);
	}

	//construct

	public C_ChannelingAttack(M_DefaultAttack model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
		// Reads the duration from the already loaded projectile asset; the fromSave constructor
		// does not set it.
		_model.channelDuration = ((GameObject)((AssetReference)_unit.view.projectileReference).Asset).GetComponent<IChannelingProjectile>().Duration;
	}

	public C_ChannelingAttack(M_DefaultAttack model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//public

	protected override void Interact()
	{
		M_Damage damage = CreateDamage();
		view.LaunchProjectile(damage);
	}

	private static readonly string[] _animationNames =
	{
		"attack",
		"channel",
		"recovery"
	};
}
