/*
 * Action that makes the navigator identified by the nav string the current one, then ends with
 * success.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Input")]
public class SetNavigator : ActionTask
{
    public BBParameter<string> nav;

    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        Services.Navigator.SetCurrent(nav.value);

        EndAction(true);
    }
}
