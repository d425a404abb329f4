/// <summary>
/// The four corners of a rectangle, top pair first, then bottom pair.
/// </summary>
public enum Corner
{
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight
}
