/*
 * Adapts projectile strategies so that one instance can serve many projectiles. Each interface
 * call attaches the projectile model it receives and then forwards to a protected hook that reads
 * the attached model. The State property fetches the model's state on first use and caches it, and
 * the cache is cleared whenever a different model is attached or Init runs.
 */
using UnityEngine;

public abstract class ProjectileStrategyAdapter<TProjectileModel, TProjectileState> :
	BaseControllerAdapter<M_ProjectileEffect>,
	IProjectileStrategy<TProjectileModel>
	where TProjectileModel : M_ProjectileEffect
	where TProjectileState : ProjectileState, new()
{
	private TProjectileState _state;

	public TProjectileState State
	{
		get
		{
			if (_state == null)
			{
				// The cached state is valid only for the currently attached model.
				_state = _model.GetState<TProjectileState>();
			}
			return _state;
		}
	}

	protected override void Attach(M_ProjectileEffect model)
	{
		// Compares references, so re-attaching the same projectile keeps the cached state instead
		// of fetching it again.
		if ((object)_model == (object)model) return;
		// Clearing before base.Attach makes the next State read fetch from the new model.
		_state = null;
		base.Attach(model);
	}

	void IProjectileStrategy<TProjectileModel>.Init(TProjectileModel model)
	{
		Distribute(model, Init);
	}

	protected virtual void Init()
	{
		// Clears the cache even when the model has not changed, so the next State read fetches it
		// again.
		_state = null;
	}

	bool IProjectileStrategy<TProjectileModel>.FindTargets(TProjectileModel model, System.Collections.Generic.IList<M_Unit> targets)
	{
		// The caller's list is handed to the subclass hook, and its return value is passed back
		// unchanged.
		return Distribute(model, FindTargets, targets);
	}

	protected abstract bool FindTargets(System.Collections.Generic.IList<M_Unit> targets);

	Vector3 IProjectileStrategy<TProjectileModel>.GetNextPosition(TProjectileModel model, float deltaTime)
	{
		return Distribute(model, GetNextPosition, deltaTime);
	}

	protected abstract Vector3 GetNextPosition(float deltaTime);

	void IProjectileStrategy<TProjectileModel>.Rotate(TProjectileModel model, Vector3 direction)
	{
		Distribute(model, Rotate, direction);
	}

	protected abstract void Rotate(Vector3 direction);

	void IProjectileStrategy<TProjectileModel>.Retarget(TProjectileModel model, M_Unit newTarget, bool useOffset)
	{
		Distribute(model, Retarget, newTarget, useOffset);
	}

	public abstract void Retarget(M_Unit newTarget, bool useOffset);

	bool IProjectileStrategy<TProjectileModel>.IsFinished(TProjectileModel model)
	{
		return Distribute(model, IsFinished);
	}

	protected abstract bool IsFinished();

	void IProjectileStrategy<TProjectileModel>.Finish(TProjectileModel model)
	{
		Distribute(model, Finish);
	}

	protected abstract void Finish();
}
