/*
 * Action that resets the navigator's current selection when the current command is in commands,
 * or, with invert set, when it is not.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;

[Category("Input")]
public class ResetCurrent : ActionTask
{
    public BBParameter<bool> invert;
    public BBParameter<List<string>> commands;

    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        // A null commands list counts as no match, so only an inverted task resets in that case.
        if (invert.value != (commands.value != null && commands.value.Contains(Services.Navigator.currentCommand)))
        {
            Services.Navigator?.ResetCurrent();
        }

        EndAction(true);
    }
}
