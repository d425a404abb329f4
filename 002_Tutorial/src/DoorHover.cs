/*
 * Handles the mouse over a door: picks a cursor that shows the door's direction and whether it is
 * open, and on a left click moves the player to the next room through that door. The click only
 * takes effect for doors in the current room and when the session's move trigger confirms it. It
 * chooses an instant or an animated transition from the game settings.
 */
using UnityEngine;

public class DoorHover : Clickable
{
    public override Cursor OverCursor
    {
        get
        {
            // A door without a live model gets the default cursor, and the direction checks below
            // are skipped.
            if (door.model == null || door.model.disposed)
            {
                return Cursor.Default;
            }

            // This check comes before the direction cursors, so an open door shows the feeding
            // cursor while food.canMove is false.
            if (!Global.Root.session.food.canMove && door.model.state == DoorState.Open)
            {
                return Cursor.TimeToFeed;
            }

            switch (door.direction)
            {
                case Direction.Up:
                    return door.model.state == DoorState.Open ? Cursor.DoorUpOpen : Cursor.DoorUpClosed;
                case Direction.Down:
                    return door.model.state == DoorState.Open ? Cursor.DoorDownOpen : Cursor.DoorDownClosed;
                case Direction.Left:
                    return door.model.state == DoorState.Open ? Cursor.DoorLeftOpen : Cursor.DoorLeftClosed;
                case Direction.Right:
                    return door.model.state == DoorState.Open ? Cursor.DoorRightOpen : Cursor.DoorRightClosed;
            }

            return Cursor.Default;
        }
    }

    public override Cursor CapturedCursor
    {
        get
        {
            // Shows the same cursor while the input is captured as while hovering.
            return OverCursor;
        }
    }

    public V_Door door;
    M_Session session;

    public override void OnEnter(InputState state)
    {
        door.Hover(true);
    }

    public override void OnExit(InputState state)
    {
        door.Hover(false);
    }

    public override bool OnOver(InputState state)
    {
        return true;
    }

    public override bool OnLeftDown(InputState state)
    {
        return true;
    }

    /// <summary>
    /// Returns true on every path, whether or not a move starts.
    /// </summary>
    public override bool OnLeftClick(InputState state)
    {
        if (session.rooms.current != door.model.room)
        {
            return true;
        }

        if (!M_SessionTriggers._allowMove.Confirm(session.triggers))
        {
            return true;
        }

        if (session.data.game.instantTransitions)
        {
            Services.Rooms.InstantMove(door.direction).Forget();
        }
        else
        {
            Services.Rooms.Move(door.direction).Forget();
        }

        return true;
    }

    void Awake()
    {
        // The session is cached once here and reused for each click.
        session = Global.Root.session;
    }
}
