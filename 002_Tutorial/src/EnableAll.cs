/*
 * Action that calls EnableAll on the shared navigator and ends with success. While quitting, it
 * returns without ending.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Input")]
public class EnableAll : ActionTask
{
    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        Services.Navigator.EnableAll();

        EndAction(true);
    }
}
