/*
 * Condition that fails when the navigator's current state is listed in filteredOutValues, and
 * passes for any other state.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System.Collections.Generic;

[Category("Input")]
public class FilterOnCurrentState : ConditionTask
{
    public BBParameter<List<string>> filteredOutValues;

    protected override bool OnCheck()
    {
        return !filteredOutValues.value.Contains(Services.Navigator.currentState);
    }
}
