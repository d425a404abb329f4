/// <summary>
/// Something clickable that may supply cursors for over, captured and over-left states.
/// </summary>
public interface IClickable {
    bool ProvidesCursor { get; }
    Cursor OverCursor { get; }
    Cursor CapturedCursor { get; }
    Cursor OverLeftCursor { get; }
}
