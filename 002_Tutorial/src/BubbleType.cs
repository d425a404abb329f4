/// <summary>
/// Kinds of bubble: DefaultChoice plus Human, Zombie and NPC1 variants.
/// </summary>
public enum BubbleType {
    DefaultChoice,
    Human,
    Zombie,
    NPC1
}
