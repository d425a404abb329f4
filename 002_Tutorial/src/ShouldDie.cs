/*
 * Condition true once health is zero or below.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class ShouldDie : BTCondition {
    
    protected override bool OnCheck() {
        if(model.health <= 0f) return true;
        return false;
    }
}
