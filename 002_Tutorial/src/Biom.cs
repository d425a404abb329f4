/// <summary>
/// Biome kinds, each a distinct power of two after None.
/// </summary>
public enum Biom {
    None = 0,
    Desporite = 1,
    Veganite = 2,
    Necro = 4,
    Moonite = 8,
    Nature = 16,
    Hell = 32
}
