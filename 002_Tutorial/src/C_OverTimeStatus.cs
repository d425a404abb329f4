/*
 * Calls Tick on a schedule set by tickTimer. Timed statuses tick once for each tick boundary that
 * the remaining time crosses. Infinite statuses keep their own countdown in timeRemaining, which
 * is refilled by one interval after each tick.
 */
using MEC.Extensions;
using UnityEngine;

public abstract class C_OverTimeStatus<TStatusModel> : C_Status<TStatusModel> where TStatusModel : M_OverTimeStatus, new()
{
	protected override void ApplyStatus()
	{
		if (IsInfinite)
			_model.timeRemaining = _model.tickTimer;
	}

	protected override void RemoveStatus() { }

	protected override void OnTimer(float prevTimer, float newTimer)
	{
		// For example, with tickTimer 1, remaining time 3.1 dropping to 2.9 gives ceil 4 then 3,
		// which is one tick.
		int prevTick = Mathf.CeilToInt(prevTimer / _model.tickTimer);
		int newTick = Mathf.CeilToInt(newTimer / _model.tickTimer);

		for (int i = prevTick; i > newTick; i--)
			Tick();
	}

	protected override void OnTimer(float deltaTime)
	{
		_model.timeRemaining -= deltaTime;
		if (_model.timeRemaining <= 0)
		{
			_model.timeRemaining += _model.tickTimer;
			Tick();
		}
	}

	protected abstract void Tick();
}
