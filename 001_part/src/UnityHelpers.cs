/// <summary>
/// Helpers imported statically by Variables and ReactiveTextColor; neither calls one, so it is empty.
/// </summary>
public static class UnityHelpers
{
}
