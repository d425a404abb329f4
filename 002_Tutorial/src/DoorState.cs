/// <summary>
/// Two door states, with Closed as the zero default.
/// </summary>
public enum DoorState {
	Closed,
	Open
}
