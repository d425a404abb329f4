/*
 * Action that turns on the UI screen named by screenName, if the screens service exists, then ends
 * with success.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Input")]
public class ScreenOn : ActionTask
{
    public BBParameter<string> screenName;

    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        Services.UIScreens?.On(screenName.value);

        EndAction(true);
    }
}
