/*
 * Action that turns off the named UI screen when the current command is in commands, or, with
 * invert set, when it is not.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;

[Category("Input")]
public class ScreenOff : ActionTask
{
    public BBParameter<string> screenName;
    public BBParameter<bool> invert;
    public BBParameter<List<string>> commands;

    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        // A null commands list counts as no match, so only an inverted task turns the screen off
        // then.
        if (invert.value != (commands.value != null && commands.value.Contains(Services.Navigator.currentCommand)))
        {
            Services.UIScreens?.Off(screenName.value);
        }

        EndAction(true);
    }
}
