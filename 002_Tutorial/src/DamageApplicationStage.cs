/// <summary>
/// Stages of damage application; IDamageAddon reports one of these.
/// </summary>
public enum DamageApplicationStage {
	BeforeModification,
	BeforeApplication,
	After
}
