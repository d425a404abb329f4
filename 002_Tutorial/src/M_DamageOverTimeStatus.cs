/*
 * Over-time status with a plain damage field that Release sets back to zero.
 */
using Newtonsoft.Json;

public class M_DamageOverTimeStatus : M_OverTimeStatus
{
	public float damage;

	protected override void Release()
	{
		base.Release();
		damage = 0f;
	}
}
