/*
 * Generic controller that creates, activates, times, and removes statuses, working on whichever
 * model was last attached. CreateStatus takes a pooled model, attaches it, adds it to the owner's
 * status list, runs Init, and keeps the list sorted by priority. Init records each model in a
 * per-unit set and hooks the unit's dispose event once per unit, so the unit's statuses of this
 * type are disposed with it. Activate applies the status and sets its time, OnTimer counts that
 * time down, and Deactivate, AfterFight, and Dispose undo the status according to its scope.
 */
using System.Collections.Generic;
using MEC;
using MEC.Extensions;
using UnityEngine;

public abstract class C_Status<TStatusModel> : StatusAdapter<TStatusModel> where TStatusModel : M_Status, new()
{
	protected abstract string Name { get; }
	protected virtual string EffectAddress => null;
	protected virtual bool ApplyOnRestore => false;
	/// <summary>
	/// A zero or negative timeAmount makes the status last until something removes it; the
	/// countdown never deactivates it.
	/// </summary>
	protected virtual bool IsInfinite => _model.timeAmount <= 0;

	protected override string Icon => null;

	/// <summary>
	/// Maps each unit to the models this controller holds on it. Each set is claimed from a pool
	/// and goes back when it empties or its unit is disposed.
	/// </summary>
	private Dictionary<M_Unit, HashSet<TStatusModel>> _unitMap = new();

	protected override void Restore()
	{
		// Reruns Init to rebuild the unit map and tooltip, and reapplies only active, undisposed
		// statuses that opt in through ApplyOnRestore.
		Init();
		if (!_model.disposed && _model.active && ApplyOnRestore)
		{
			ApplyStatus();
		}
	}

	protected sealed override TStatusModel CreateStatus(
		M_Unit statusOwner,
		StatusScope scope,
		StatusPriority priority = StatusPriority.None,
		IModel referenceModel = null,
		string source = null,
		bool commit = true
	)
	{
		TStatusModel status = M_Status.Get<TStatusModel>();
		status.source = source;
		status.scope = scope;
		status.priority = priority;
		status.referenceModel = referenceModel;

		// Attach makes this model the one that Init and later calls act on, so it must come first.
		Attach(status);

		status.unit = statusOwner;
		// The model joins the unit's list before Init, so a dispose inside Init can find it and
		// remove it.
		status.unit.statuses.Add(status);

		Init();

		// Insertion sort puts the single new entry into priority order.
		status.unit.statuses.InsertionSort(Utils.statusPriorityComparison);

		// With commit false, the caller has to commit the unit's status list itself.
		if (commit)
			status.unit.Commit(M_Unit._statuses);

		return status;
	}

	protected virtual void Init()
	{
		_model.controllerName = GetType().ToString();
		_model.name = Name;
		_model.icon = Icon;

		if (!_model.unit.disposed)
		{
			// For the first status of this type on the unit, claim a set and subscribe to the
			// unit's dispose event; later statuses reuse both.
			if (!_unitMap.TryGetValue(_model.unit, out var set))
			{
				set = HashSetPool<TStatusModel>.Claim();
				_unitMap.Add(_model.unit, set);

				_model.unit.OnBeforeDispose += OnBeforeUnitDisposed;
			}

			_unitMap[_model.unit].Add(_model);
		}
		else
		{
			// A status created on an already disposed unit is disposed at once and gets no
			// tooltip.
			Dispose();
			return;
		}

		CreateTooltip(_model);
	}

	protected virtual C_Tooltip CreateTooltip(TStatusModel model) => new C_StatusTooltip(model);

	private void OnBeforeUnitDisposed(Model sender, ref bool declineDispose)
	{
		// Unsubscribes first, since the handler is meant to run once per unit.
		sender.OnBeforeDispose -= OnBeforeUnitDisposed;
		if (sender is not M_Unit unit)
			return;

		if (!_unitMap.TryGetValue(unit, out var set))
			return;

		_unitMap.Remove(unit);
		foreach (var status in set)
		{
			unit.statuses.Remove(status);
			// Dispose acts on the attached model, so each status is attached before it is
			// disposed.
			Attach(status);
			Dispose();
		}

		HashSetPool.Release(set);
	}

	protected sealed override void DetachFromUnit(bool commit = true)
	{
		if (_model.unit is null)
			return;

		// Drops the model from its unit's set; the last one out releases the set and the dispose
		// subscription.
		if (_unitMap.TryGetValue(_model.unit, out var set) && set.Remove(_model))
		{
			if (set.Count == 0)
			{
				_unitMap.Remove(_model.unit);
				HashSetPool.Release(set);

				_model.unit.OnBeforeDispose -= OnBeforeUnitDisposed;
			}
		}

		// Commits only when the model was really in the list, commit is requested, and the unit
		// isn't disposed.
		if (_model.unit.statuses.Remove(_model) && commit && !_model.unit.disposed)
			_model.unit.Commit(M_Unit._statuses);
	}

	protected override void Dispose()
	{
		// A second call on a disposed model does nothing.
		if (_model is null || _model.disposed)
			return;

		DetachFromUnit();

		// Passing disposing true stops Deactivate from calling Dispose again for timed statuses.
		Deactivate(disposing: true);
		_model.Dispose();
	}

	protected sealed override void Activate(float duration = -1)
	{
		if (_model.disposed)
			return;

		// A dead unit gets no new status; the status is disposed instead.
		if (_model.unit.dead)
		{
			Dispose();
			return;
		}

		// The time is set even when the status is already active, so activating again can lengthen
		// it.
		ProlongTime(duration);

		if (_model.active)
		{
			// An already active status only replays its effect sound, so ApplyStatus runs once per
			// activation.
			_model.effect?.view.PlaySound();
			return;
		}
		else
			_model.Set(M_Status._active, true);

		// Applies only when the status is infinite or still has time left.
		if (IsInfinite || _model.timeRemaining > 0)
		{
			ApplyStatus();
			_model.unit.Commit();

			// Fight-scoped effects show only in the Fight stage; BeforeFight adds them when the
			// fight starts.
			bool isFight = _model.scope.Has(StatusScope.Fight);
			if (!isFight || (isFight && Global.Root.session.stage == SessionStage.Fight))
				AddEffect();
		}
	}

	protected sealed override void Deactivate() => Deactivate(disposing: false);
	protected void Deactivate(bool disposing)
	{
		// Guards against removing a status twice.
		if (!_model.active)
			return;

		_model.Set(M_Status._active, false);

		RemoveEffect();

		// RemoveStatus is skipped on a disposed unit.
		if (!_model.unit.disposed)
			RemoveStatus();

		// Timed statuses are disposed when they deactivate, unless a dispose is already under way.
		if (!disposing && _model.scope.Has(StatusScope.Timed))
			Dispose();
	}

	protected sealed override void BeforeFight()
	{
		if (!_model.active)
			return;

		if (_model.scope.Has(StatusScope.Fight))
			AddEffect();

		BeforeFightInternal();
	}

	protected virtual void BeforeFightInternal() { }

	protected sealed override void AfterFight()
	{
		AfterFightInternal();

		// After a fight, statuses without Permanent or AfterFight scope are disposed, Timed ones
		// deactivate, and Fight-scoped ones only lose their effect.
		if (!_model.scope.HasAny(StatusScope.Permanent | StatusScope.AfterFight))
		{
			Dispose();
			return;
		}

		if (_model.scope.Has(StatusScope.Timed))
		{
			Deactivate();
			return;
		}

		if (_model.scope.Has(StatusScope.Fight))
			RemoveEffect();
	}

	protected virtual void AfterFightInternal() { }

	private void AddEffect()
	{
		// Statuses without an effect address show no effect.
		if (EffectAddress is null)
			return;

		var effect = M_Effect.Get();
		effect.unit = _model.unit;

		Services.PrefabEffectPool.Create(effect, EffectAddress);
		_model.effect = effect;
	}

	private void RemoveEffect()
	{
		if (EffectAddress != null && _model.effect != null)
		{
			// On a dead unit the view is detached before it ends.
			if (_model.unit.dead)
				_model.effect.view?.Detach();

			_model.effect.view?.End();
			_model.effect = null;
		}
	}

	protected sealed override void OnTimer()
	{
		// Uses Time.deltaTime, so it expects one call per frame.
		if (!_model.active || _model.unit.disposed)
			return;

		if (_model.unit.dead)
		{
			Dispose();
			return;
		}

		// Finite statuses count down, let subclasses react to the span they crossed, commit the
		// new time, and deactivate at zero. Infinite statuses only pass on the frame delta.
		if (!IsInfinite)
		{
			float prevRemaining = _model.timeRemaining;
			_model.timeRemaining -= Time.deltaTime;

			OnTimer(prevRemaining, _model.timeRemaining);

			_model.Commit(M_Status._timeRemaining);

			if (_model.timeRemaining <= 0)
			{
				Deactivate();
				return;
			}
		}
		else
			OnTimer(Time.deltaTime);
	}


	protected virtual void OnTimer(float prevTimer, float newTimer) { }
	protected virtual void OnTimer(float deltaTime) { }

	protected sealed override bool HasStatus(M_Unit unit, IModel referenceModel = null)
	{
		// The lookup goes through the unit and matches the optional reference model.
		return unit.HasStatus<TStatusModel>(referenceModel, out _);
	}

	protected sealed override TStatusModel GetStatus(M_Unit unit, IModel referenceModel = null)
	{
		return unit.HasStatus<TStatusModel>(referenceModel, out var status) ? status : null;
	}

	protected void ProlongTime(float time)
	{
		// After a tiny epsilon is taken off, a positive time shorter than the time left is
		// ignored, so 2 s left and 5 s asked gives 5. Otherwise the time left is overwritten,
		// including by a non-positive value, and timeAmount grows to match if it was smaller.
		time -= 0.00001f;
		if (time > 0 && time < _model.timeRemaining)
			return;

		_model.Set(M_Status._timeRemaining, time);
		if (_model.timeAmount < time)
			_model.Set(M_Status._timeAmount, time);
	}
}
