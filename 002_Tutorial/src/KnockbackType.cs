/// <summary>
/// Three knockback kinds: fly, push and dodge.
/// </summary>
public enum KnockbackType {
    Fly,
    Push,
    Dodge
}
