/// <summary>
/// Explored is 2 implicitly, Locked is 3, and Current is 4.
/// </summary>
public enum RoomState {
    Unknown,
    Unexplored,
    Explored,
    Locked = 3,
    Current = 4
}
