/*
 * Screen models: a base screen with reactive modal, active, enabled and shown flags, a tooltip
 * screen holding a tooltip and its placement, and a dialog screen holding a dialog and its
 * variables.
 */
using System.Collections.Generic;
using UnityEngine;

public class M_UIScreen : Model
{
    public static ReactiveProperty<bool> _modal = new();
    public bool modal { get { return _modal.Get(this); } set { _modal.Set(this, value); } }
    public static ReactiveProperty<bool> _active = new();
    public bool active { get { return _active.Get(this); } set { _active.Set(this, value); } }
    public static ReactiveProperty<bool> _enabled = new();
    public bool enabled { get { return _enabled.Get(this); } set { _enabled.Set(this, value); } }
    public static ReactiveProperty<bool> _shown = new();
    public bool shown { get { return _shown.Get(this); } set { _shown.Set(this, value); } }
}

public class M_TooltipScreen : M_UIScreen
{
    /// <summary>
    /// tooltip and relativePosition are plain fields while position is descriptor-backed, so of the
    /// three only position changes pass through a reactive descriptor.
    /// </summary>
    public M_Tooltip tooltip;
    public static ReactiveProperty<Vector2> _position = new();
    public TooltipPosition relativePosition;
    public Vector2 position { get { return _position.Get(this); } set { _position.Set(this, value); } }
    public static TriggerProperty _dirty = new();
    /// <summary>
    /// Setter-only here, unlike M_Tooltip.dirty, which also has a getter.
    /// </summary>
    public bool dirty { set { _dirty.Set(this, value); } }
}

public class M_DialogScreen : M_UIScreen
{
    public static ReactiveRefProperty<M_Dialog> _dialog = new();
    public M_Dialog dialog { get { return _dialog.Get(this); } set { _dialog.Set(this, value); } }
    /// <summary>
    /// Starts as an empty dictionary on each new dialog screen rather than null.
    /// </summary>
    public Dictionary<string, object> variables = new();
}
