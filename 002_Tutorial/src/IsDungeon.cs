/*
 * Condition that is true only while the session stage is Dungeon. It reports false while quitting
 * or once the session is disposed.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Input")]
public class IsDungeon : ConditionTask
{
    protected override bool OnCheck()
    {
        if (Global.quitting || Global.Root.session.disposed)
            return false;

        if (Global.Root.session.stage == SessionStage.Dungeon)
        {
            return true;
        }

        return false;
    }
}
