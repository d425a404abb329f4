/*
 * Ranged attack that fires several projectiles per execution, one per animation event.
 * StartExecution zeroes the shot count and subscribes to the view's event receiver. Each event
 * plays a shot sound and launches a zero-damage projectile until the last shot, which launches the
 * real damage. Reset unsubscribes after that shot or on abort.
 */
using Newtonsoft.Json.Linq;

public class C_MultiShotAttack<TSkillModel> : C_RangedAttack<TSkillModel> where TSkillModel : M_MultiShotAttack
{
	//public
	public C_MultiShotAttack(TSkillModel model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_MultiShotAttack(TSkillModel model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//private
	private V_AnimationEventReceiver eventReceiver;
	private V_AnimationEventReceiver.AnimationEventDelegate animationEventDelegate;

	//interface

	protected override void Init()
	{
		base.Init();
		eventReceiver = view.GetComponent<V_AnimationEventReceiver>();
		animationEventDelegate = OnAnimationEvent;
	}

	public override void StartExecution()
	{
		base.StartExecution();
		_model.count = 0;
		eventReceiver.OnEvent += animationEventDelegate;
	}

	protected override void PlaySound()
	{
		//do nothing
	}

	private void OnAnimationEvent()
	{
		// Example with number 3: events 1 and 2 launch empty shots, and event 3 resets and deals
		// damage; a lost target also resets.
		if (++_model.count > _model.number || _model.target == null)
		{
			Reset();
		}
		else
		{
			PlaySound(unit.view.attackSound, _model.count - 1);

			if (_model.count == _model.number)
			{
				Reset();
				Interact();
			}
			else
				NoDamageInteract();
		}
	}

	public override void EndAttackAnimation()
	{
	}

	public void NoDamageInteract()
	{
		M_Damage damage = M_Damage.Get(DamageType.Physical, 0f, unit, _model.target);

		view.LaunchProjectile(damage);
	}

	public override void OnAbort()
	{
		base.OnAbort();

		if (_model.disposed)
			return;

		Reset();
	}

	private void Reset()
	{
		eventReceiver.OnEvent -= animationEventDelegate;
		_model.count = 0;
	}
}
