/*
 * An input target that shows no cursor and overrides UI. Each handler returns its serialized flag,
 * so with the defaults it reports true for mouse-over and for left, right and middle presses.
 */
using MEC;
using UnityEngine;
using UnityEngine.UI;

public class RaycastBlocker : Clickable {
    [SerializeField] private bool blockMouseOver = true;
    [SerializeField] private bool blockLeftMouseButton = true;
    [SerializeField] private bool blockRightMouseButton = true;
    [SerializeField] private bool blockMiddleMouseButton = true;

    public override bool ProvidesCursor { get { return false; }}

    public override bool OverridesUI { get { return true; }}

    public override bool OnOver(InputState state) {
        return blockMouseOver;
    }

    /// <summary>
    /// Hovering with the right button reports the same value as plain mouse-over.
    /// </summary>
    public override bool OnOverRight(InputState state) {
        return blockMouseOver;
    }

    public override bool OnLeftDown(InputState state) {
        return blockLeftMouseButton;
    }

    public override bool OnRightDown(InputState state) {
        return blockRightMouseButton;
    }

    public override bool OnMiddleDown(InputState state) {
        return blockMiddleMouseButton;
    }
}
