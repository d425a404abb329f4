/*
 * Condition that passes when the navigator's current command string equals the blackboard value.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Input")]
public class CheckCommand : ConditionTask
{
    public BBParameter<string> valueToCompare;

    protected override bool OnCheck()
    {
        return Services.Navigator.currentCommand == valueToCompare.value;
    }
}
