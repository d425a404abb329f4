/*
 * Damage-over-time status adding a percentage flag that Release resets to false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

public class M_DyingDotStatus : M_DamageOverTimeStatus
{
	public bool percentage;

	protected override void Release()
	{
		base.Release();
		percentage = false;
	}
}
