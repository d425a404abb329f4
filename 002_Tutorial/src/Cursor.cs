/// <summary>
/// Cursor shapes, including an open and a closed door cursor for each of four directions.
/// </summary>
public enum Cursor {
	Default,
	Pointer,
	DoorUpOpen,
	DoorDownOpen,
	DoorLeftOpen,
	DoorRightOpen,
	DoorUpClosed,
	DoorDownClosed,
	DoorLeftClosed,
	DoorRightClosed,
	TimeToFeed
}
