/*
 * Shows its sprite while the pointer is over it, but only if the player has a selected unit that
 * is not disposed or dead; leaving hides the sprite and drops the selection.
 */
using System;
using UnityEngine;

public class V_SacrificialPit : Clickable {
    [SerializeField]
    private SpriteRenderer sr;

    [NonSerialized]
    public Vector2Int position;
    [SerializeField]
    public Vector2 offset;

    private M_Unit selected;

    public override void OnEnter(InputState state) {
        selected = Global.Root.session?.player?.selected;
        if (selected == null) {
            return;
        }

        if (selected.disposed) {
            selected = null;
            return;
        }

        if (!selected.dead) {
            sr.enabled = true;
        }
    }

    public override void OnExit(InputState state) {
        if (sr != null) {
            sr.enabled = false;
        }
        selected = null;
    }
}
