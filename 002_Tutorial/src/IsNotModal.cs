/*
 * Condition that passes when game time is not modal. It always fails while the application is
 * quitting.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine.InputSystem.LowLevel;

[Category("Input")]
public class IsNotModal : ConditionTask
{
    protected override bool OnCheck()
    {
        if (Global.quitting)
            return false;

        if (!Global.Root.gameTime.modal)
        {
            return true;
        }

        return false;
    }
}
