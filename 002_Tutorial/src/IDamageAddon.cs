/// <summary>
/// An addon that names the damage stage at which it acts.
/// </summary>
public interface IDamageAddon : IAddon {
    DamageApplicationStage stage { get; }
}
