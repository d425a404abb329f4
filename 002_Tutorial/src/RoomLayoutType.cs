/// <summary>
/// The type column of a room layout (M_RoomLayout.type, 0 when blank).
/// </summary>
public enum RoomLayoutType {
    Default,
    NoDoors
}
