/// <summary>
/// The four directions, Right and Left first, then Up and Down.
/// </summary>
public enum Direction {
    Right,
    Left,
    Up,
    Down
}
