using UnityEngine;
using UnityEngine.InputSystem;

public class InputState
{
    // Key modifier state
    public bool ctrl;
    public bool alt;
    public bool shift;

    // The mouse position
    public Vector2 viewportMousePos;

    // A specific position for whatever
    public Vector2 point;

    // If something has been captured
    public IClickable captured;

    public Device device;
}
