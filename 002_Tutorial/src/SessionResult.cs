/// <summary>
/// Session outcome of None, Win or Loss, with None as the zero default.
/// </summary>
public enum SessionResult {
    None,
    Win,
    Loss
}
