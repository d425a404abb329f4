/// <summary>
/// Helpers imported statically by Variables and ReactiveTextColor (neither calls one), and
/// extensions for the game.
/// </summary>
public static class UnityHelpers
{
    /// <summary>The outermost Canvas above this transform (null when there is none).</summary>
    public static UnityEngine.Canvas GetRootCanvas(this UnityEngine.Transform transform)
    {
        var canvas = transform.GetComponentInParent<UnityEngine.Canvas>();
        return canvas == null ? null : canvas.rootCanvas;
    }
}
