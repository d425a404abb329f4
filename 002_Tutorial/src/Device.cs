/// <summary>
/// Input device kinds, each a distinct power of two after None.
/// </summary>
public enum Device {
    None        = 0,
    Mouse       = 1,
    Touch       = 2,
    Keyboard    = 4,
    Gamepad     = 8
}
