/*
 * Action that, after the back, give-item or force-default command, makes the current room's unit
 * layout navigator the current navigator.
 */
using MEC;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Input")]
public class SetUnitLayoutNavigator : ActionTask
{
    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        if (Global.Root.session is null || Global.Root.session.disposed ||
            Global.Root.session.rooms?.current?.unitLayout?.view?.navigator is null)
        {
            // Until that navigator exists, the task reschedules itself rather than ending. For any
            // other command it ends without changing navigators.
            MECUtils.Delay(Global.Timing, OnUpdate);
            return;
        }

        if (Services.Navigator.currentCommand == "back"
            || Services.Navigator.currentCommand == "give-item"
            || Services.Navigator.currentCommand == "force-default")
        {
            Services.Navigator.SetCurrent(Global.Root.session.rooms.current.unitLayout.view.navigator);
        }


        EndAction(true);
    }
}
