/// <summary>
/// A projectile that exposes a channeling duration as a float.
/// </summary>
public interface IChannelingProjectile
{
    float Duration { get; }
}
