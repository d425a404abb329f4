/*
 * Graph action that activates the input action maps named in the maps blackboard list on the
 * shared navigator, then ends with success.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;

[Category("Input")]
public class ActivateActionMaps : ActionTask
{
    public BBParameter<List<string>> maps;

    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        Services.Navigator.ActivateMaps(maps.value);

        EndAction(true);
    }
}
