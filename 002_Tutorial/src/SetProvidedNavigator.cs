/*
 * Action that makes current the navigator staged in navigatorToSet. When nothing is staged, it
 * reuses the navigator this task stored on its previous run.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine.InputSystem;

[Category("Input")]
public class SetProvidedNavigator : ActionTask
{
    Navigator nav;

    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        // Hacky, but does the trick
        nav = Services.Navigator.navigatorToSet ?? nav;
        Services.Navigator.SetCurrent(nav);

        EndAction(true);
    }
}
