/*
 * Variant of ActivateActionMaps that picks the list from the session stage: maps in the Dungeon
 * stage, fightMaps in any other stage.
 */
using MEC;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;

[Category("Input")]
public class ActivateDefaultActionMaps : ActivateActionMaps
{
    public BBParameter<List<string>> fightMaps;
    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        if (Global.Root.session is null || Global.Root.session.disposed)
        {
            // With no live session, the task reschedules itself through MECUtils.Delay instead of
            // ending, so it succeeds only once a session exists.
            MECUtils.Delay(Global.Timing, OnUpdate);
            return;
        }

        if (Global.Root.session.stage == SessionStage.Dungeon)
            Services.Navigator.ActivateMaps(maps.value);
        else
            Services.Navigator.ActivateMaps(fightMaps.value);
        

        EndAction(true);
    }
}
