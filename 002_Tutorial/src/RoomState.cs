/// <summary>
/// Explored is 2 implicitly, and Current jumps to 4, leaving 3 unused.
/// </summary>
public enum RoomState {
    Unknown,
    Unexplored,
    Explored,
    Current = 4
}
