/*
 * Status with a reactive tickTimer that Release sets back to zero after the base release.
 */
using UnityEngine;

public class M_OverTimeStatus : M_Status
{
	public static ReactiveProperty<float> _tickTimer = new ReactiveProperty<float>();

	public float tickTimer 
	{
		get => _tickTimer.Get(this);
        set => _tickTimer.Set(this, value);
    }

	protected override void Release()
	{
		base.Release();
		tickTimer = 0f;
	}
}
