/// <summary>
/// A window size given as integer width and height.
/// </summary>
public struct WindowSize {
	public int width;
	public int height;
}
