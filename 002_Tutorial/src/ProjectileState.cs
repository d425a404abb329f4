/*
 * Base projectile state whose Clone returns a fresh empty instance.
 */
using Newtonsoft.Json;

[System.Serializable]
public class ProjectileState
{
	public virtual ProjectileState Clone() => new ProjectileState();
}
