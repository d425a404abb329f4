/// <summary>
/// Three knockback stages: in, fly and out.
/// </summary>
public enum KnockbackStage {
    In,
    Fly,
    Out
}
